namespace WpfApp1 { public static class FolderPathHelper { } }
