/*
 * Wraps the 7z.exe command-line tool to build and extract 7z archives, optionally
 * password-protected. Compress and Uncompress validate their paths and assemble a 7z argument
 * string, then hand it to Run, which starts the process, waits for it and maps exit code 0 to
 * true. A password given to the constructor is never passed as typed: TransformPassword rearranges
 * it first, so archives made here open only through this same transform and password. The silent
 * flag controls only whether 7z gets a visible window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Bralavia.ManageWPK.Domain.Interfaces;

namespace Bralavia.ManageWPK.Domain.Adapters
{
    /// <summary>
    /// 
    /// </summary>
    public class ZipAdapter : IZipAdapter
    {
        /// <summary>
        /// 
        /// </summary>
        private readonly string _password;

        /// <summary>
        /// 
        /// </summary>
        private readonly bool _silent;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="silent"></param>
        public ZipAdapter(bool silent)
        {
            this._silent = silent;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="password"></param>
        /// <param name="silent"></param>
        public ZipAdapter(string password, bool silent) : this(silent)
        {
            // A password must be non-blank and at least six characters long; that length also
            // keeps the substrings taken by TransformPassword within range. The silent-only
            // constructor leaves the password null, which turns encryption off.
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException(nameof(password));
            }

            this._password = password;

            if (this._password.Length < 6)
            {
                throw new InvalidOperationException("Length of password is too short.");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationFileName"></param>
        /// <returns></returns>
        public bool Compress(string sourcePath, string destinationFileName)
        {
            return this.Compress(new[] { sourcePath }, destinationFileName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourcePaths"></param>
        /// <param name="destinationFileName"></param>
        /// <returns></returns>
        public bool Compress(string[] sourcePaths, string destinationFileName)
        {
            if (sourcePaths == null)
            {
                throw new ArgumentNullException(nameof(sourcePaths));
            }

            // Every path is validated before anything else is checked or deleted. An empty array
            // passes validation but then fails on paths[0] with ArgumentOutOfRangeException.
            List<string> paths = sourcePaths.ToList();
            paths.ForEach(path =>
            {
                this.ValidatePath(path);
            });

            // Each path is quoted and the quoted paths are joined by spaces; for example,
            // C:\src\*.* and C:\tmp\.metadata become "C:\src\*.*" "C:\tmp\.metadata".
            string path2zip = paths.Count > 1 ?
                                    paths.Select(path => $@"""{path}""").Aggregate((a, b) => $"{a} {b}") :
                                    $@"""{paths[0]}""";

            if (string.IsNullOrWhiteSpace(destinationFileName))
            {
                throw new ArgumentNullException(nameof(destinationFileName));
            }

            FileInfo destinationFile = new FileInfo(destinationFileName);
            // The 7z a command adds to an existing archive, so an older file of the same name is
            // removed first and the archive holds only this run's content.
            if (destinationFile.Exists)
            {
                destinationFile.Delete();
            }

            // With a password, -p sets it and -mhe also encrypts the archive headers so file names
            // are hidden. The trailing space separates it from the destination name.
            string password = string.IsNullOrWhiteSpace(this._password) ? "" : $@"-p{TransformPassword(this._password)} -mhe ";

            // a adds files, -t7z selects the 7z format, and -r recurses into subfolders.
            string arguments = $@"a -t7z -r {password}""{destinationFileName}"" {path2zip}";

            return this.Run(arguments);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destinationPath"></param>
        /// <returns></returns>
        public bool Uncompress(string sourceFileName, string destinationPath)
        {
            return this.Uncompress(sourceFileName, destinationPath, null);
        }

        /// <summary>
        /// 
        /// </summary>      
        /// <param name="sourceFileName"></param>
        /// <param name="destinationPath"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public bool Uncompress(string sourceFileName, string destinationPath, string pattern)
        {
            this.ValidateSourceFileName(sourceFileName);

            if (string.IsNullOrWhiteSpace(destinationPath))
            {
                throw new ArgumentNullException(nameof(destinationPath));
            }

            // Without a password this yields a single space, which keeps the x command and the
            // quoted source name apart.
            string password = string.IsNullOrWhiteSpace(this._password) ? " " : $@"-p{TransformPassword(this._password)} ";

            // x extracts with full paths and -o sets the output folder (no space after -o). -aoa
            // overwrites existing files without prompting, and an optional trailing pattern limits
            // extraction to matching entries.
            string arguments = $@"x {password}""{sourceFileName}"" -o""{destinationPath}"" -aoa {pattern}";

            return this.Run(arguments);
        }

        private void ValidatePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (path.Contains("*"))
            {
                // A wildcard path such as C:\src\*.* is checked through its folder, C:\src.
                path = Path.GetDirectoryName(path);
            }

            if (!new DirectoryInfo(path).Exists)
            {
                throw new DirectoryNotFoundException(path);
            }
        }

        private void ValidateSourceFileName(string sourceFileName)
        {
            if (string.IsNullOrWhiteSpace(sourceFileName))
            {
                throw new ArgumentNullException(nameof(sourceFileName));
            }

            if (!new FileInfo(sourceFileName).Exists)
            {
                throw new FileNotFoundException(sourceFileName);
            }
        }

        private bool Run(string arguments)
        {
            using (Process p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "7z.exe",
                    Arguments = arguments
                }
            })
            {
                // In silent mode no console window is created; otherwise the 7z window shows.
                if (this._silent)
                {
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                p.Start();
                // Blocks until 7z finishes; any non-zero exit code yields false.
                p.WaitForExit();

                return p.ExitCode == 0;
            }
        }

        private string TransformPassword(string value)
        {
            // Builds the upper-cased first character, an apostrophe, the last two characters, an
            // ampersand, then Length-2 characters starting at index 1; for abcdef this gives
            // A'ef&bcde.
            return $"{value.Substring(0, 1).ToUpper()}'{value.Substring(value.Length - 2)}&{value.Substring(1, value.Length - 2)}";
        }
    }
}
