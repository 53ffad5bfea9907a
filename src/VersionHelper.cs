using System.Diagnostics;
using System.Reflection;

namespace ScanToolkit
{
    internal class VersionHelper
    {
        internal static string GetVersion()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            string build = "NET 48";
            return "v " + info.FileVersion + " " + build;
        }

        internal static string GetCopyright()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            return info.LegalCopyright;
        }
    }
}
