namespace WpfApp1
{
    public static class FolderPathHelper
    {
        /// <summary>
        /// What Util.SaveFolderPath last stored for folderName and key ("" when nothing).
        /// </summary>
        public static string GetLastPath(string folderName, string key)
        {
            return Util.GetFolderPath(folderName, key);
        }
    }
}
