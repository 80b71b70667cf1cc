/*
 * Resolves paths against a base folder, the directory of the assembly containing this class, and
 * picks fresh temporary folder names under it. The base folder is computed on first use and cached
 * in a static field for the life of the process.
 */
using System;
using System.IO;

namespace Bralavia.ManageWPK.Domain.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public static class LocationHelper
    {
        /// <summary>
        /// 
        /// </summary>
        private static string _currentPath;

        /// <summary>
        /// 
        /// </summary>
        public static string CurrentPath
        {
            get
            {
                // If the assembly location cannot be read, the process's current directory is used
                // instead; an empty result is recomputed on the next access.
                if (string.IsNullOrEmpty(_currentPath))
                {
                    try
                    {
                        _currentPath = Path.GetDirectoryName(typeof(LocationHelper).Assembly.Location);
                    }
                    catch
                    {
                        _currentPath = Environment.CurrentDirectory;
                    }
                }

                return _currentPath;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static string GetLocation(string location)
        {
            // Blank input yields the base folder, a relative path is appended to it, and a rooted
            // path is returned as given; for example, data becomes <base>\data.
            if (string.IsNullOrWhiteSpace(location))
            {
                return CurrentPath;
            }

            if (!Path.IsPathRooted(location))
            {
                return Path.Combine(CurrentPath, location);
            }

            return location;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static string GetTempFolder()
        {
            return GetTempFolder(null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static string GetTempFolder(string location)
        {
            // The parent folder must already exist, but the returned folder is not created here.
            // Callers create it: UnpackageService does so directly, and PackageService through
            // FileHelper.
            string tempPath = GetLocation(location);

            DirectoryInfo tempDirectoryInfo = new DirectoryInfo(tempPath);
            if (!tempDirectoryInfo.Exists)
            {
                throw new DirectoryNotFoundException(tempPath);
            }

            string newTempFolder;
            // A new GUID name is drawn until no subfolder of that name exists.
            do
            {
                newTempFolder = Guid.NewGuid().ToString();
            } while (tempDirectoryInfo.GetDirectories(newTempFolder).Length != 0);

            return Path.Combine(tempDirectoryInfo.FullName, newTempFolder);
        }
    }
}
