/*
 * Resolves the two paths an unpack needs. The package file is required and, when relative, is made
 * absolute against LocationHelper's base folder; the destination folder is resolved the same way.
 */
using System;
using System.IO;
using Bralavia.ManageWPK.Domain.Helpers;

namespace Bralavia.ManageWPK.Domain.Entities
{
    /// <summary>
    /// 
    /// </summary>
    public class Unpackage
    {
        /// <summary>
        /// 
        /// </summary>
        private readonly string _sourceFileName;

        /// <summary>
        /// 
        /// </summary>
        private readonly string _destinationPath;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destinationPath"></param>
        public Unpackage(string sourceFileName, string destinationPath)
        {
            if (string.IsNullOrWhiteSpace(sourceFileName))
            {
                throw new ArgumentNullException(nameof(sourceFileName));
            }

            this._sourceFileName = LocationHelper.GetLocation(sourceFileName);

            // Without a destination, the package file name minus its extension becomes a folder
            // under the base folder, not beside the package; for example, pkg\App_1.2.3.wpk
            // unpacks to <CurrentPath>\App_1.2.3.
            string destination = string.IsNullOrWhiteSpace(destinationPath) ? Path.GetFileNameWithoutExtension(this._sourceFileName) : destinationPath;
            this._destinationPath = LocationHelper.GetLocation(destination);
        }

        /// <summary>
        /// 
        /// </summary>
        public string SourceFileName { get => this._sourceFileName; }

        /// <summary>
        /// 
        /// </summary>
        public string DestinationPath { get => this._destinationPath; }
    }
}
