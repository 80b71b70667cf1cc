/*
 * Extracts a package archive into a destination folder after checking that it really is a package.
 * The work happens in a fresh temporary folder in a fixed order. Only the .metadata folder is
 * extracted first, and its metadata.json is read and validated. Then everything is extracted and
 * the executable's presence confirmed, after which the metadata files go to the destination root
 * and the remaining files to the destination under the package's Location folder. Optionally the
 * metadata files are renamed with the packet type, and the temporary folder is deleted in a
 * finally block once created.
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
    public class UnpackageService
    {
        private readonly IZipAdapter _zipAdapter;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="zipAdapter"></param>
        public UnpackageService(IZipAdapter zipAdapter)
        {
            _zipAdapter = zipAdapter ?? throw new ArgumentNullException(nameof(zipAdapter));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="unpackageDto"></param>
        /// <returns></returns>
        public bool Execute(UnpackageDto unpackageDto)
        {
            if (unpackageDto == null)
            {
                throw new ArgumentNullException(nameof(unpackageDto));
            }

            DirectoryInfo tempPath = null;

            try
            {
                // Both paths are resolved against LocationHelper's base folder; a blank
                // destination becomes a folder named after the package file.
                Unpackage unpackage = new Unpackage(unpackageDto.SourceFileName, unpackageDto.DestinationPath);

                tempPath = this.CreateTempPath();
                // Extracting the metadata first lets an invalid archive be rejected before its
                // full contents are unpacked.
                this.UnpackageMetadata(unpackage.SourceFileName, tempPath);
                MetadataJson metadataJson = this.ValidateMetadataFiles(unpackage.SourceFileName, tempPath);
                this.UnpackageFile(unpackage.SourceFileName, tempPath, metadataJson);
                this.CopyToDestination(tempPath, metadataJson, unpackage.DestinationPath);

                if (unpackageDto.AddName)
                {
                    this.AddPackageTypeToMetadataFiles(unpackage.DestinationPath, metadataJson.PacketType);
                }

                return true;
            }
            finally
            {
                if (tempPath != null)
                {
                    tempPath.Delete(true);
                }
            }
        }

        /// <summary>
        /// GetTempFolder only picks a name, so the folder is created here; the later GetFiles calls
        /// need it to exist.
        /// </summary>
        private DirectoryInfo CreateTempPath()
        {
            DirectoryInfo tempPath = new DirectoryInfo(LocationHelper.GetTempFolder());

            if (!tempPath.Exists)
            {
                tempPath.Create();
            }

            return tempPath;
        }

        private void UnpackageMetadata(string sourceFileName, DirectoryInfo tempPath)
        {
            // The pattern limits 7z to the .metadata entries, and any non-zero 7z exit code is
            // reported as an invalid package.
            if (!this._zipAdapter.Uncompress(sourceFileName, tempPath.FullName, Metadata.Consts.MetadataFolderName))
            {
                throw new InvalidOperationException($"File {sourceFileName} is not a valid package file.");
            }
        }

        private MetadataJson ValidateMetadataFiles(string sourceFileName, DirectoryInfo tempPath)
        {
            // The file is searched for in all subfolders, and the first match is used.
            FileInfo[] files = tempPath.GetFiles(Metadata.Consts.MetadataJsonFileName, SearchOption.AllDirectories);

            if (files.Length == 0)
            {
                throw new InvalidOperationException($"File {sourceFileName} is not a valid package file.");
            }

            MetadataJson metadataJson = MetadataJson.Deserialize(files[0].FullName);

            if (!metadataJson.IsValid())
            {
                throw new InvalidOperationException($"File {sourceFileName} is not a valid package file.");
            }

            return metadataJson;
        }

        private void UnpackageFile(string sourceFileName, DirectoryInfo tempPath, MetadataJson metadataJson)
        {
            // The full extraction goes into the same folder, and -aoa overwrites the .metadata
            // files extracted before.
            if (!this._zipAdapter.Uncompress(sourceFileName, tempPath.FullName))
            {
                throw new InvalidOperationException($"An error occurred unpackaging file {sourceFileName}.");
            }

            // The executable may be in any subfolder; only its presence by name is checked.
            if (tempPath.GetFiles(metadataJson.ExeName, SearchOption.AllDirectories).Length == 0)
            {
                throw new InvalidOperationException($"File {sourceFileName} doesn't contain {metadataJson.ExeName}.");
            }
        }

        /// <summary>
        /// Metadata files land directly in the destination root. The .metadata folder is then
        /// deleted from the temporary folder so it is not copied a second time along with the
        /// package files.
        /// </summary>
        private void CopyToDestination(DirectoryInfo tempPath, MetadataJson metadataJson, string destinationPath)
        {
            //// Copy to destination path. Metadata is copied first
            DirectoryInfo metadataPath = new DirectoryInfo(Path.Combine(tempPath.FullName, Metadata.Consts.MetadataFolderName));
            DirectoryHelper.CopyFilesRecursively(metadataPath, new DirectoryInfo(destinationPath));
            metadataPath.Delete(true);

            // For example, a Location of 000042\1.2.3 places the package files in
            // <destination>\000042\1.2.3, the layout UploadService reads.
            string path = Path.Combine(destinationPath, metadataJson.Location);
            DirectoryHelper.CopyFilesRecursively(tempPath, new DirectoryInfo(path));
        }

        private void AddPackageTypeToMetadataFiles(string destinationPath, int packetType)
        {
            // Renames both metadata files in the destination root, so packages of different packet
            // types unpacked into the same destination keep separate metadata files.
            foreach (string file in new[] { Metadata.Consts.MetadataJsonFileName, Metadata.Consts.MetadataSqlFileName })
            {
                string sourceFileName = Path.Combine(destinationPath, file);
                // For example, with packet type 42, metadata.json becomes metadata_42.json; the
                // type is not zero-padded here. A file of that name from an earlier unpack is
                // replaced.
                string fileName = $"{Path.GetFileNameWithoutExtension(file)}_{packetType}{Path.GetExtension(file)}";
                string destinationFileName = Path.Combine(destinationPath, fileName);
                File.Delete(destinationFileName);
                File.Move(sourceFileName, destinationFileName);
            }
        }
    }
}
