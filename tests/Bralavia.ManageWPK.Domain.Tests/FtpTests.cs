/*
 * Runs UploadService and DeleteService through FtpAdapter against an FTP server on localhost, with
 * a fresh temp folder per test instance standing in for an unpacked version. CreateVersion writes
 * metadata.json into that folder and the version's files under the Location the metadata names.
 * Upload sends the whole folder, and Connect opens a separate FluentFTP client so the remote tree
 * can be checked. Dispose removes the folder only if a test created it.
 */
using System;
using System.IO;
using System.Net;
using FluentFTP;
using Bralavia.ManageWPK.Domain.Adapters;
using Bralavia.ManageWPK.Domain.Dtos;
using Bralavia.ManageWPK.Domain.Entities;
using Bralavia.ManageWPK.Domain.Helpers;
using Bralavia.ManageWPK.Domain.Services;
using Xunit;

namespace Bralavia.ManageWPK.Domain.Tests
{
    /// <summary>
    /// Upload and delete against the FTP server on localhost that .ci/run starts.
    /// </summary>
    public class FtpTests : IDisposable
    {
        /// <summary>
        /// Only the path is fixed here. A test that fails before writing anything leaves no folder,
        /// which is why Dispose checks that it exists.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public void Dispose()
        {
            if (Directory.Exists(this._root))
            {
                Directory.Delete(this._root, true);
            }
        }

        /// <summary>
        /// Lays out an unpacked version of app.exe 1.0.0.0: metadata.json in the root, the files under Location.
        /// </summary>
        private string CreateVersion(int packetType, params string[] files)
        {
            MetadataJson metadataJson = new MetadataJson
            {
                ExeName = "app.exe",
                Version = "1.0.0.0",
                PacketType = packetType,
                NumFiles = files.Length,
                Location = MetadataJson.GetLocation(packetType, "1.0.0.0")
            };
            // The metadata sits in the root, while the files go into the Location subfolder
            // beneath it, mirroring what UnpackageService produces.
            FileHelper.Create(Path.Combine(this._root, Metadata.Consts.MetadataJsonFileName), metadataJson.Serialize());

            foreach (string file in files)
            {
                FileHelper.Create(Path.Combine(this._root, metadataJson.Location, file), file);
            }

            // The tests use this same string as the remote folder path after upload.
            return metadataJson.Location;
        }

        private bool Upload()
        {
            return new UploadService(new FtpAdapter()).Execute(new FtpConfigurationDto { Host = "localhost", LocalPath = this._root });
        }

        private static FtpClient Connect()
        {
            // The check client logs in with the DTO's default credentials, the same ones the
            // services get, since the tests set only Host on their DTOs.
            FtpConfigurationDto defaults = new FtpConfigurationDto();
            FtpClient ftpClient = new FtpClient("localhost", new NetworkCredential(defaults.UserName, defaults.Password));
            ftpClient.Connect();
            return ftpClient;
        }

        [Fact]
        public void Upload_SendsTheVersionTreeAndReplacesTheEarlierUpload()
        {
            string location = this.CreateVersion(901, "app.exe", "sub/readme.txt");
            Assert.True(this.Upload());

            using (FtpClient ftpClient = Connect())
            {
                Assert.True(ftpClient.FileExists(location + "/app.exe"));
                Assert.True(ftpClient.FileExists(location + "/sub/readme.txt"));
            }

            // The second layout keeps the same packet type and version, so it targets the same
            // remote Location as the first.
            Directory.Delete(this._root, true);
            this.CreateVersion(901, "app.exe", "other.txt");
            Assert.True(this.Upload());

            using (FtpClient ftpClient = Connect())
            {
                // After the second upload the remote folder holds only the new layout. The stale
                // sub/readme.txt is gone and no Location_TMP folder is left behind.
                Assert.True(ftpClient.FileExists(location + "/other.txt"));
                Assert.False(ftpClient.FileExists(location + "/sub/readme.txt"));
                Assert.False(ftpClient.DirectoryExists(location + "_TMP"));
            }
        }

        [Fact]
        public void Upload_RejectsALayoutThatDoesNotMatchItsMetadata()
        {
            Directory.CreateDirectory(this._root);
            // An empty root has no metadata.json.
            Assert.Throws<FileNotFoundException>(() => this.Upload());

            string location = this.CreateVersion(903);
            // NumFiles is 0 and the Location folder does not exist.
            Assert.Throws<DirectoryNotFoundException>(() => this.Upload());

            Directory.Delete(this._root, true);
            this.CreateVersion(903, "readme.txt");
            // One file exists, but it is not the app.exe the metadata names.
            Assert.Throws<FileNotFoundException>(() => this.Upload());

            File.WriteAllText(Path.Combine(this._root, location, "app.exe"), "");
            // app.exe now exists but is empty, and the folder holds two files where NumFiles says
            // one.
            Assert.Throws<InvalidOperationException>(() => this.Upload());
        }

        [Fact]
        public void Delete_RemovesTheVersionOnlyWhenItExists()
        {
            string location = this.CreateVersion(902, "app.exe");
            Assert.True(this.Upload());

            DeleteService deleteService = new DeleteService(new FtpAdapter());
            Assert.True(deleteService.Execute(new FtpConfigurationDto { Host = "localhost", RemotePath = location }));

            using (FtpClient ftpClient = Connect())
            {
                Assert.False(ftpClient.DirectoryExists(location));
            }

            // Deleting a version that is no longer on the server returns false rather than
            // throwing.
            Assert.False(deleteService.Execute(new FtpConfigurationDto { Host = "localhost", RemotePath = location }));
        }
    }
}
