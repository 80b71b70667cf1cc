/*
 * Builds a package archive from a source folder. Metadata validates the folder and reads the
 * executable's version. The metadata JSON and SQL files are written into a .metadata folder under
 * a fresh temporary folder, and the zip adapter archives the source contents together with that
 * folder. Once chosen, the temporary folder is removed in a finally block.
 */
using System;
using System.IO;
using Bralavia.ManageWPK.Domain.Dtos;
using Bralavia.ManageWPK.Domain.Entities;
using Bralavia.ManageWPK.Domain.Helpers;
using Bralavia.ManageWPK.Domain.Interfaces;

namespace Bralavia.ManageWPK.Domain.Services
{
    /// <summary>
    /// 
    /// </summary>
    public class PackageService
    {
        private readonly IZipAdapter _zipAdapter;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="zipAdapter"></param>
        public PackageService(IZipAdapter zipAdapter)
        {
            _zipAdapter = zipAdapter ?? throw new ArgumentNullException(nameof(zipAdapter));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="packageDto"></param>
        /// <returns></returns>
        public bool Execute(PackageDto packageDto)
        {
            if (packageDto == null)
            {
                throw new ArgumentNullException(nameof(packageDto));
            }

            DirectoryInfo tempPath = null;

            try
            {
                // Throws before any temporary folder is chosen if the arguments are invalid or the
                // executable is missing from the source tree.
                Metadata metadata = new Metadata(packageDto.ExeName, packageDto.PacketType, packageDto.SourcePath, packageDto.WpkName);
                string sourcePath = metadata.SourcePath;

                // The folder name is only picked here; FileHelper.Create creates the folder and
                // its .metadata subfolder when it writes the first file.
                tempPath = new DirectoryInfo(LocationHelper.GetTempFolder());
                string tempMetadataPath = Path.Combine(tempPath.FullName, Metadata.Consts.MetadataFolderName);

                string metadataJsonFile = Path.Combine(tempMetadataPath, Metadata.Consts.MetadataJsonFileName);
                string metadataJsonText = metadata.GetJsonText();
                FileHelper.Create(metadataJsonFile, metadataJsonText);

                string metadataSqlFile = Path.Combine(tempMetadataPath, Metadata.Consts.MetadataSqlFileName);
                string metadataSqlText = metadata.GetInsertStatement();
                FileHelper.Create(metadataSqlFile, metadataSqlText);

                string destinationFileName = metadata.GetDestionationFileName(packageDto.DestinationPath, packageDto.PackageExtension);
                // The wildcard lets the adapter check the source folder while passing its contents
                // to 7z; UnpackageService later expects .metadata directly under the extraction
                // folder.
                string[] paths = new[] { Path.Combine(sourcePath, "*.*"), tempMetadataPath };

                return this._zipAdapter.Compress(paths, destinationFileName);
            }
            finally
            {
                if (tempPath != null)
                {
                    tempPath.Delete(true);
                }
            }
        }
    }
}
