/*
 * Copies a folder tree into another folder, creating the target and its subfolders as needed. At
 * each level it handles subfolders before files, and files already in the target are overwritten.
 */
using System.IO;

namespace Bralavia.ManageWPK.Domain.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public class DirectoryHelper
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            if (!target.Exists)
            {
                target.Create();
            }

            foreach (DirectoryInfo directory in source.GetDirectories())
            {
                DirectoryHelper.CopyFilesRecursively(directory, target.CreateSubdirectory(directory.Name));
            }

            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), overwrite: true);
            }
        }
    }
}
