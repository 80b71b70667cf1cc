/*
 * Publishes a local folder tree to an FTP server and removes it again; each call opens its own
 * FluentFTP connection from the host, credentials and retry count in an FtpConfigurationDto. An
 * upload first goes to a sibling folder named after RemotePath with a _TMP suffix, walking the
 * local tree recursively. Only then is RemotePath replaced, by deleting it and renaming the
 * staging folder. A delete removes RemotePath and reports whether it was there.
 */
using System;
using System.IO;
using System.Net;
using FluentFTP;
using Bralavia.ManageWPK.Domain.Dtos;
using Bralavia.ManageWPK.Domain.Helpers;
using Bralavia.ManageWPK.Domain.Interfaces;

namespace Bralavia.ManageWPK.Domain.Adapters
{
    /// <summary>
    /// 
    /// </summary>
    public class FtpAdapter : IFtpAdapter
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="ftpConfigurationDto"></param>
        /// <returns></returns>
        public bool UploadComponent(FtpConfigurationDto ftpConfigurationDto)
        {
            if (ftpConfigurationDto == null)
            {
                throw new ArgumentNullException(nameof(ftpConfigurationDto));
            }

            // The local folder is resolved and checked before any connection is made, so a missing
            // folder fails with DirectoryNotFoundException without touching the server.
            DirectoryInfo localDirectory = this.GetLocalPath(ftpConfigurationDto.LocalPath);

            using (FtpClient ftpClient = this.CreateFtp(ftpConfigurationDto))
            {
                ftpClient.Connect();

                // For example, a RemotePath of 000042\1.2.3 is staged in 000042\1.2.3_TMP; a
                // staging folder left from an earlier interrupted run is removed first.
                string serverPathAux = $"{ftpConfigurationDto.RemotePath}_TMP";
                if (ftpClient.DirectoryExists(serverPathAux))
                {
                    ftpClient.DeleteDirectory(serverPathAux);
                }

                this.UploadFiles(ftpClient, localDirectory, serverPathAux);

                string serverOldPath = ftpConfigurationDto.RemotePath;

                // The existing remote copy is deleted only after every file has been uploaded, and
                // upload errors are thrown (FtpError.Throw), so a failed upload leaves it in
                // place.
                if (ftpClient.DirectoryExists(serverOldPath))
                {
                    ftpClient.DeleteDirectory(serverOldPath);
                }

                ftpClient.Rename(serverPathAux, serverOldPath);
                // Success is reported only as true; failures surface as exceptions.
                return true;
            }
        }

        private DirectoryInfo GetLocalPath(string localPath)
        {
            DirectoryInfo localDirectory = new DirectoryInfo(LocationHelper.GetLocation(localPath));

            if (!localDirectory.Exists)
            {
                throw new DirectoryNotFoundException($"Path {localPath} not exists.");
            }

            return localDirectory;
        }

        private FtpClient CreateFtp(FtpConfigurationDto ftpConfiguration)
        {
            return new FtpClient
            {
                Host = ftpConfiguration.Host,
                Credentials = new NetworkCredential(ftpConfiguration.UserName, ftpConfiguration.Password),
                RetryAttempts = ftpConfiguration.Attempts
            };
        }

        /// <summary>
        /// Creates the remote folder and uploads the files directly in localPath, overwriting them.
        /// It then recurses into each subfolder, extending the remote path by that subfolder's
        /// name.
        /// </summary>
        private void UploadFiles(FtpClient ftpClient, DirectoryInfo localPath, string remotePath)
        {
            ftpClient.CreateDirectory(remotePath);
            var files = localPath.EnumerateFiles();

            ftpClient.UploadFiles(files, remotePath, FtpRemoteExists.Overwrite, createRemoteDir: true, verifyOptions: FtpVerify.Retry, errorHandling: FtpError.Throw);

            foreach (DirectoryInfo subdirectory in localPath.EnumerateDirectories())
            {
                this.UploadFiles(ftpClient, subdirectory, Path.Combine(remotePath, subdirectory.Name));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ftpConfigurationDto"></param>
        /// <returns></returns>
        public bool DeleteComponent(FtpConfigurationDto ftpConfigurationDto)
        {
            if (ftpConfigurationDto == null)
            {
                throw new ArgumentNullException(nameof(ftpConfigurationDto));
            }

            using (FtpClient ftpClient = this.CreateFtp(ftpConfigurationDto))
            {
                ftpClient.Connect();

                string serverPath = ftpConfigurationDto.RemotePath;
                if (ftpClient.DirectoryExists(serverPath))
                {
                    ftpClient.DeleteDirectory(serverPath);
                    return true;
                }

                // Returns false, without error, when RemotePath does not exist on the server.
                return false;
            }
        }
    }
}
