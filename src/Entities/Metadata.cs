/*
 * Builds the description of a package from a source folder: the entry executable, a numeric packet
 * type and the package name. The executable's product version and the total file count are read
 * from the folder itself. The constructor checks its arguments and then scans the folder, so
 * constructing a Metadata succeeds only if the executable is found. From this state it renders the
 * metadata.json text, a SQL script that registers the version, and the package file name;
 * PackageService writes the first two into a .metadata folder that travels inside the archive.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Bralavia.ManageWPK.Domain.Helpers;

namespace Bralavia.ManageWPK.Domain.Entities
{
    /// <summary>
    /// 
    /// </summary>
    public class Metadata
    {
        /// <summary>
        /// 
        /// </summary>
        public class Consts
        {
            /// <summary>
            /// Name of the folder that holds the metadata files inside a package and, after
            /// unpacking, at the destination root.
            /// </summary>
            public const string MetadataFolderName = ".metadata";

            public const string MetadataJsonFileName = "metadata.json";

            public const string MetadataSqlFileName = "insertToTSV.sql";

            /// <summary>
            /// Used when the given extension is blank or lacks a leading dot.
            /// </summary>
            public const string DefaultPackageExtension = ".wpk";
        }

        /// <summary>
        /// 
        /// </summary>
        private readonly string _exeName;

        /// <summary>
        /// 
        /// </summary>
        private readonly int _packetType;

        /// <summary>
        /// 
        /// </summary>
        private readonly string _sourcePath;

        /// <summary>
        /// 
        /// </summary>
        private readonly string _wpkName;

        /// <summary>
        /// exeName and sourcePath must not be null, and packetType must not be negative. A null or
        /// empty wpkName falls back to the executable name without its extension, so App.exe gives
        /// App. The folder scan runs last, so it sees the final field values.
        /// </summary>
        public Metadata(string exeName, int packetType, string sourcePath, string wpkName)
        {
            this._exeName = exeName ?? throw new ArgumentNullException(nameof(exeName));
            this._sourcePath = sourcePath ?? throw new ArgumentNullException(nameof(sourcePath));

            if (packetType < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(packetType));
            }

            this._packetType = packetType;

            this._wpkName = wpkName;

            if (string.IsNullOrEmpty(wpkName))
            {
                this._wpkName = Path.GetFileNameWithoutExtension(this._exeName);
            }

            this.ValidateData();
        }

        /// <summary>
        /// 
        /// </summary>
        public string ExeName { get => this._exeName; }

        /// <summary>
        /// 
        /// </summary>
        public int PacketType { get => this._packetType; }

        /// <summary>
        /// 
        /// </summary>
        public string SourcePath { get => this._sourcePath; }

        /// <summary>
        /// 
        /// </summary>
        public string WpkName { get => this._wpkName; }

        /// <summary>
        /// 
        /// </summary>
        public string Version { get; internal set; }

        /// <summary>
        /// 
        /// </summary>
        public bool Exists { get; internal set; }

        /// <summary>
        /// 
        /// </summary>
        public int NumFiles { get; internal set; }

        /// <summary>
        /// 
        /// </summary>
        public void ValidateData()
        {
            // Counts every file in the source tree, in all subfolders, and finds the executable by
            // name ignoring case; if several subfolders contain it, the first in enumeration order
            // wins. A missing source folder surfaces as DirectoryNotFoundException from the
            // enumeration.
            DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(this.SourcePath);
            var files = sourceDirectoryInfo.EnumerateFiles("*.*", SearchOption.AllDirectories).ToList();

            // UploadService later compares this count with the files in the unpacked version
            // folder.
            this.NumFiles = files.Count;

            FileInfo exeFile = files.Find(file => string.Compare(file.Name, this.ExeName, ignoreCase: true) == 0);
            this.Exists = exeFile != null;

            if (!this.Exists)
            {
                throw new FileNotFoundException($"{this.ExeName} not found in {this.SourcePath}.");
            }

            // The version is read from the file that the search found, in whichever subfolder.
            this.Version = FileVersionInfoHelper.GetProductVersion(exeFile.FullName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetInsertStatement()
        {
            // The script deletes any row with the same version and terminal type before inserting,
            // so running it twice leaves one row. {0} is the version and {1} the packet type.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("IF EXISTS(");
            sql.AppendLine("    SELECT 1 FROM TERMINAL_SOFTWARE_VERSIONS WHERE");
            sql.AppendLine("    TSV_VERSION = '{0}'");
            sql.AppendLine("    AND TSV_TERMINAL_TYPE = {1}");
            sql.AppendLine(")");
            sql.AppendLine("BEGIN");
            sql.AppendLine("    DELETE FROM TERMINAL_SOFTWARE_VERSIONS WHERE");
            sql.AppendLine("    TSV_VERSION = '{0}'");
            sql.AppendLine("    AND TSV_TERMINAL_TYPE = {1}");
            sql.AppendLine("END");
            sql.AppendLine("INSERT INTO TERMINAL_SOFTWARE_VERSIONS");
            sql.AppendLine("(TSV_CLIENT_ID, TSV_BUILD_ID, TSV_TERMINAL_TYPE, TSV_VERSION)");
            sql.AppendLine("VALUES");
            sql.AppendLine("(0, 0, {1}, '{0}')");

            // Single quotes in the version are doubled to keep the SQL string literal intact; a
            // null version is formatted as an empty string.
            return string.Format(sql.ToString(), this.Version?.Replace("'", "''"), this.PacketType);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetJsonText()
        {
            // Location is derived from packet type and version, matching the value
            // MetadataJson.IsValid recomputes.
            MetadataJson metadataJson = new MetadataJson
            {
                ExeName = this.ExeName,
                Version = this.Version,
                PacketType = this.PacketType,
                Location = MetadataJson.GetLocation(this.PacketType, this.Version),
                NumFiles = this.NumFiles
            };

            return metadataJson.Serialize();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="destinationPath"></param>
        /// <param name="packageExtension"></param>
        /// <returns></returns>
        public string GetDestionationFileName(string destinationPath, string packageExtension)
        {
            // For example, with WpkName App, version 1.2.3 and no extension, a relative
            // destination out becomes <CurrentPath>\out\App_1.2.3.wpk.
            string destination = LocationHelper.GetLocation(destinationPath);
            string extension = this.GetPackageExtension(packageExtension);
            string fileName = $"{this.WpkName}_{this.Version}{extension}";
            fileName = Path.Combine(destination, fileName);

            return fileName;
        }

        private string GetPackageExtension(string packageExtension)
        {
            // zip without a dot falls back to .wpk, like a blank value, while .zip is kept.
            if (string.IsNullOrWhiteSpace(packageExtension) || !packageExtension.StartsWith("."))
            {
                return Consts.DefaultPackageExtension;
            }

            return packageExtension;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetMetadataPath(string path)
        {
            // Resolves path like the other locations and appends the .metadata folder name.
            return Path.Combine(LocationHelper.GetLocation(path), Consts.MetadataFolderName);
        }
    }
}
