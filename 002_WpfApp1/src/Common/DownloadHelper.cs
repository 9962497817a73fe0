using System;
using System.IO;
using System.Net;
using WpfApp1;

namespace Common
{
    public static class DownloadHelper
    {
        /// <summary>
        /// Downloads the version file into tempDir\download_ver.txt from the address stored under
        /// SetPath / "updateUrl" in the settings store. False when no address is set or the
        /// download fails.
        /// </summary>
        public static bool DownLoadXMLConfig(string tempDir)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(Util.GetFolderPath("SetPath", "updateUrl"), Path.Combine(tempDir, "download_ver.txt"));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
