/*
 * Publishes an unpacked package to FTP. It reads metadata.json from the local folder and checks
 * the version folder named by its Location: it must exist, contain the executable and hold exactly
 * the recorded number of files. The configuration is then pointed at that version folder locally
 * and at the same relative path remotely, and handed to the FTP adapter. The caller's
 * configuration object is changed in place.
 */
using System;
using System.IO;
using System.Linq;
using Bralavia.ManageWPK.Domain.Dtos;
using Bralavia.ManageWPK.Domain.Entities;
using Bralavia.ManageWPK.Domain.Helpers;
using Bralavia.ManageWPK.Domain.Interfaces;

namespace Bralavia.ManageWPK.Domain.Services
{
    /// <summary>
    /// 
    /// </summary>
    public class UploadService
    {
        private readonly IFtpAdapter _ftpAdapter;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ftpAdapter"></param>
        public UploadService(IFtpAdapter ftpAdapter)
        {
            _ftpAdapter = ftpAdapter ?? throw new ArgumentNullException(nameof(ftpAdapter));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ftpConfigurationDto"></param>
        /// <returns></returns>
        public bool Execute(FtpConfigurationDto ftpConfigurationDto)
        {
            if (ftpConfigurationDto == null)
            {
                throw new ArgumentNullException(nameof(ftpConfigurationDto));
            }

            // A blank LocalPath means LocationHelper's base folder; a relative one is resolved
            // under it.
            DirectoryInfo localPath = new DirectoryInfo(LocationHelper.GetLocation(ftpConfigurationDto.LocalPath));

            MetadataJson metadataJson = this.ValidateMetadataFiles(localPath);

            // For example, with Location 000042\1.2.3, the local folder <local>\000042\1.2.3 is
            // uploaded to 000042\1.2.3 on the server, staged by the adapter through
            // 000042\1.2.3_TMP.
            ftpConfigurationDto.LocalPath = Path.Combine(localPath.FullName, metadataJson.Location);
            ftpConfigurationDto.RemotePath = metadataJson.Location;

            return this._ftpAdapter.UploadComponent(ftpConfigurationDto);
        }

        private MetadataJson ValidateMetadataFiles(DirectoryInfo sourcePath)
        {
            if (sourcePath == null)
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }

            if (!sourcePath.Exists)
            {
                throw new DirectoryNotFoundException($"Path {sourcePath.FullName} not exists.");
            }

            string fileName = Metadata.Consts.MetadataJsonFileName;
            // The search covers all subfolders and uses the first metadata.json found.
            FileInfo[] metadataFiles = sourcePath.GetFiles(fileName, SearchOption.AllDirectories);

            if (metadataFiles.Length == 0)
            {
                throw new FileNotFoundException($"File {fileName} not exists in {sourcePath} path.");
            }

            MetadataJson metadataJson = MetadataJson.Deserialize(metadataFiles[0].FullName);

            if (!metadataJson.IsValid())
            {
                throw new InvalidOperationException($"File {fileName} is not valid.");
            }

            // The version folder is Location under the local folder, as UnpackageService lays it
            // out.
            DirectoryInfo versionPath = new DirectoryInfo(Path.Combine(sourcePath.FullName, metadataJson.Location));
            if (!versionPath.Exists)
            {
                throw new DirectoryNotFoundException($"Path {versionPath.FullName} not exists.");
            }

            var exeFiles = versionPath.EnumerateFiles("*.*", SearchOption.AllDirectories);
            if (!exeFiles.Any(file => string.Compare(file.Name, metadataJson.ExeName, ignoreCase: true) == 0))
            {
                throw new FileNotFoundException($"File {metadataJson.ExeName} not exists in {versionPath} path.");
            }

            // The count covers every file in the version folder tree and must equal NumFiles,
            // which Metadata recorded from the source tree at packaging; any added or missing file
            // fails the upload.
            if (exeFiles.Count() != metadataJson.NumFiles)
            {
                throw new InvalidOperationException($"Path {versionPath.FullName} doesn't contain {metadataJson.NumFiles} files.");
            }

            return metadataJson;
        }
    }
}
