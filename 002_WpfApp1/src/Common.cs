using System.Linq;
using System.Reflection;

namespace WpfApp1
{
    /// <summary>
    /// One shared instance (SingleMethod). It stands in WpfApp1 because MainWindow names it as
    /// Common while "using Common;" imports the namespace of LogHelper and DownloadHelper.
    /// </summary>
    public class Common
    {
        private static readonly Common instance = new Common();

        public static Common SingleMethod()
        {
            return instance;
        }

        /// <summary>
        /// True when this build carries tools to unpack: an embedded .exe or .zip resource, which
        /// ExtractResFile writes into the tools folder.
        /// </summary>
        public bool GetIsExtracet()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceNames().Any(n => n.EndsWith(".exe") || n.EndsWith(".zip"));
        }
    }
}
