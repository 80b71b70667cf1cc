using Bralavia.ManageWPK.Domain.Dtos;

namespace Bralavia.ManageWPK.Domain.Interfaces
{
    /// <summary>
    /// 
    /// </summary>
    public interface IFtpAdapter
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="ftpConfigurationDto"></param>
        /// <returns></returns>
        bool UploadComponent(FtpConfigurationDto ftpConfigurationDto);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ftpConfigurationDto"></param>
        /// <returns></returns>
        bool DeleteComponent(FtpConfigurationDto ftpConfigurationDto);
    }
}
