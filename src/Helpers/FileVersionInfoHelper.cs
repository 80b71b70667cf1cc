/*
 * Reads the product version string from a file's version resource; Metadata uses it as the package
 * version.
 */
using System.Diagnostics;

namespace Bralavia.ManageWPK.Domain.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public static class FileVersionInfoHelper
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetProductVersion(string fileName)
        {
            return FileVersionInfo.GetVersionInfo(fileName).ProductVersion;
        }
    }
}
