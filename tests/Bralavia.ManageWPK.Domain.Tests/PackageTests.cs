/*
 * Packages a release folder with PackageService and ZipAdapter, inspects the resulting .wpk, and
 * unpacks it again through UnpackageService. Each test gets its own temp root. CreateRelease
 * builds the release inside it, Package writes the archive into its top level, and Unpackage
 * extracts into a named subfolder. The expected archive name and metadata Location both derive
 * from the test assembly's ProductVersion, because the packaged executable is a copy of that
 * assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Bralavia.ManageWPK.Domain.Adapters;
using Bralavia.ManageWPK.Domain.Dtos;
using Bralavia.ManageWPK.Domain.Entities;
using Bralavia.ManageWPK.Domain.Helpers;
using Bralavia.ManageWPK.Domain.Services;
using Xunit;

namespace Bralavia.ManageWPK.Domain.Tests
{
    /// <summary>
    /// Packaging and unpacking through 7-Zip, reached as 7z.exe on PATH. The release's executable
    /// is a copy of this test assembly, so it has a product version.
    /// </summary>
    public class PackageTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// This value feeds the expected file name app_{version}.wpk and the Location
        /// 000042\{version}.
        /// </summary>
        private readonly string _version = FileVersionInfo.GetVersionInfo(typeof(PackageTests).Assembly.Location).ProductVersion;

        public void Dispose()
        {
            // There is no existence check because every test calls CreateRelease first, which
            // creates the root.
            Directory.Delete(this._root, true);
        }

        /// <summary>
        /// Makes a release folder holding app.exe (at exePath) and sub/readme.txt, and returns its path.
        /// </summary>
        private string CreateRelease(string exePath = "app.exe")
        {
            string sourcePath = Path.Combine(this._root, "release");
            Directory.CreateDirectory(Path.Combine(sourcePath, "sub"));
            // The executable is the test assembly, so it carries a real product version for
            // packaging to read.
            File.Copy(typeof(PackageTests).Assembly.Location, Path.Combine(sourcePath, exePath));
            File.WriteAllText(Path.Combine(sourcePath, "sub", "readme.txt"), "readme");
            return sourcePath;
        }

        private string Package(ZipAdapter zipAdapter, string sourcePath)
        {
            // Packet type 42 appears zero-padded to six digits in Location, as 000042.
            PackageDto packageDto = new PackageDto { ExeName = "app.exe", PacketType = 42, SourcePath = sourcePath, DestinationPath = this._root };
            Assert.True(new PackageService(zipAdapter).Execute(packageDto));
            // The name comes from ExeName without its extension plus the version, so app.exe with
            // version 1.2.3 gives app_1.2.3.wpk.
            return Path.Combine(this._root, $"app_{this._version}.wpk");
        }

        private bool Unpackage(ZipAdapter zipAdapter, string sourceFileName, string destination, bool addName = false)
        {
            UnpackageDto unpackageDto = new UnpackageDto { SourceFileName = sourceFileName, DestinationPath = Path.Combine(this._root, destination), AddName = addName };
            return new UnpackageService(zipAdapter).Execute(unpackageDto);
        }

        [Fact]
        public void Package_HoldsTheReleaseFilesAndTheMetadata()
        {
            string packageFileName = this.Package(new ZipAdapter(true), this.CreateRelease());

            string contents = Path.Combine(this._root, "contents");
            Assert.True(new ZipAdapter(true).Uncompress(packageFileName, contents));
            // Inside the archive, the release files keep their own layout at the top level and the
            // metadata goes into a separate .metadata folder.
            Assert.Equal(new[] { ".metadata", "sub" }, Directory.GetDirectories(contents).Select(Path.GetFileName).OrderBy(name => name));
            Assert.True(File.Exists(Path.Combine(contents, "app.exe")));
            Assert.True(File.Exists(Path.Combine(contents, "sub", "readme.txt")));

            MetadataJson metadataJson = MetadataJson.Deserialize(Path.Combine(contents, ".metadata", "metadata.json"));
            Assert.Equal("app.exe", metadataJson.ExeName);
            Assert.Equal(this._version, metadataJson.Version);
            Assert.Equal(42, metadataJson.PacketType);
            // The count covers the two release files, app.exe and sub/readme.txt, not the metadata
            // files.
            Assert.Equal(2, metadataJson.NumFiles);
            Assert.Equal($@"000042\{this._version}", metadataJson.Location);

            string sql = File.ReadAllText(Path.Combine(contents, ".metadata", "insertToTSV.sql"));
            // The generated SQL carries a value tuple with the packet type and version.
            Assert.Contains($"(0, 0, 42, '{this._version}')", sql);
        }

        [Fact]
        public void Package_ReadsTheVersionOfAnExecutableInASubfolder()
        {
            // Here the executable lies in sub as App.exe while ExeName stays app.exe, and
            // packaging still succeeds.
            string packageFileName = this.Package(new ZipAdapter(true), this.CreateRelease(Path.Combine("sub", "App.exe")));

            Assert.True(File.Exists(packageFileName));
        }

        [Fact]
        public void Unpackage_PutsTheMetadataInTheRootAndTheFilesUnderLocation()
        {
            string packageFileName = this.Package(new ZipAdapter(true), this.CreateRelease());

            Assert.True(this.Unpackage(new ZipAdapter(true), packageFileName, "unpacked"));
            // The backslash in Location makes it a nested path, 000042 then the version.
            string location = Path.Combine(this._root, "unpacked", $@"000042\{this._version}");
            Assert.True(File.Exists(Path.Combine(this._root, "unpacked", "metadata.json")));
            Assert.True(File.Exists(Path.Combine(this._root, "unpacked", "insertToTSV.sql")));
            Assert.True(File.Exists(Path.Combine(location, "app.exe")));
            Assert.True(File.Exists(Path.Combine(location, "sub", "readme.txt")));
            // Unpacking lifts the metadata files to the destination root and leaves no .metadata
            // folder beside the release files.
            Assert.False(Directory.Exists(Path.Combine(location, ".metadata")));

            // With AddName the metadata files get the packet type as a suffix, so metadata.json
            // becomes metadata_42.json.
            Assert.True(this.Unpackage(new ZipAdapter(true), packageFileName, "named", addName: true));
            Assert.True(File.Exists(Path.Combine(this._root, "named", "metadata_42.json")));
            Assert.True(File.Exists(Path.Combine(this._root, "named", "insertToTSV_42.sql")));

            // Unpacking again with AddName replaces the renamed metadata files.
            Assert.True(this.Unpackage(new ZipAdapter(true), packageFileName, "named", addName: true));
        }

        [Fact]
        public void Password_UnpacksWithTheSamePasswordOnly()
        {
            string packageFileName = this.Package(new ZipAdapter("secret1", true), this.CreateRelease());

            // A wrong password throws instead of returning false.
            Assert.Throws<InvalidOperationException>(() => this.Unpackage(new ZipAdapter("secret2", true), packageFileName, "wrong"));
            Assert.True(this.Unpackage(new ZipAdapter("secret1", true), packageFileName, "right"));
            Assert.True(File.Exists(Path.Combine(this._root, "right", $@"000042\{this._version}", "app.exe")));
        }

        [Fact]
        public void ErrorPaths_AreRejected()
        {
            string sourcePath = this.CreateRelease();
            File.Delete(Path.Combine(sourcePath, "app.exe"));
            Assert.Throws<FileNotFoundException>(() => this.Package(new ZipAdapter(true), sourcePath));

            // This snapshot of folders under LocationHelper.CurrentPath is compared at the end to
            // show that the failed unpacks leave nothing behind there.
            string[] tempFolders = Directory.GetDirectories(LocationHelper.CurrentPath);
            string notPackage = Path.Combine(this._root, "readme.wpk");
            File.WriteAllText(notPackage, "no package");
            Assert.Throws<InvalidOperationException>(() => this.Unpackage(new ZipAdapter(true), notPackage, "none"));

            // A package whose metadata names an executable that it lacks.
            MetadataJson metadataJson = new MetadataJson { ExeName = "app.exe", Version = "1.0", PacketType = 42, NumFiles = 1, Location = MetadataJson.GetLocation(42, "1.0") };
            string metadataPath = Path.Combine(this._root, Metadata.Consts.MetadataFolderName);
            FileHelper.Create(Path.Combine(metadataPath, Metadata.Consts.MetadataJsonFileName), metadataJson.Serialize());
            string noExe = Path.Combine(this._root, "noexe.wpk");
            // The archive is built from the metadata folder alone, so it holds metadata.json but
            // no app.exe.
            Assert.True(new ZipAdapter(true).Compress(metadataPath, noExe));
            Assert.Throws<InvalidOperationException>(() => this.Unpackage(new ZipAdapter(true), noExe, "none"));
            Assert.Equal(tempFolders, Directory.GetDirectories(LocationHelper.CurrentPath));

            // The constructor itself rejects this password.
            Assert.Throws<InvalidOperationException>(() => new ZipAdapter("12345", true));
        }
    }
}
