namespace Common { public static class DownloadHelper { } }
