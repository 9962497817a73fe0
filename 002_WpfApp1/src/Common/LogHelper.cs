namespace Common { public static class LogHelper { } }
