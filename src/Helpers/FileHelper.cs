/*
 * Writes a text file in one step: any existing file is deleted, the parent folder chain is created
 * if missing, and the content becomes the file's whole text. PackageService relies on this to
 * create the temporary .metadata folder.
 */
using System.IO;

namespace Bralavia.ManageWPK.Domain.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        public static void Create(string fileName, string content)
        {
            FileInfo metadataFile = new FileInfo(fileName);
            if (metadataFile.Exists)
            {
                metadataFile.Delete();
            }

            if (!metadataFile.Directory.Exists)
            {
                metadataFile.Directory.Create();
            }

            using (StreamWriter writer = metadataFile.CreateText())
            {
                writer.Write(content);
                writer.Close();
            }
        }
    }
}
