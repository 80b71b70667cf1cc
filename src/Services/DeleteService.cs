/*
 * Removes a published component from the FTP server by passing the configuration to the FTP
 * adapter. RemotePath is used exactly as given, whereas UploadService derives it from the package
 * metadata. The result is false when that remote folder did not exist.
 */
using System;
using Bralavia.ManageWPK.Domain.Dtos;
using Bralavia.ManageWPK.Domain.Interfaces;

namespace Bralavia.ManageWPK.Domain.Services
{
    /// <summary>
    /// 
    /// </summary>
    public class DeleteService
    {
        private readonly IFtpAdapter _ftpAdapter;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ftpAdapter"></param>
        public DeleteService(IFtpAdapter ftpAdapter)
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

            return this._ftpAdapter.DeleteComponent(ftpConfigurationDto);
        }
    }
}
