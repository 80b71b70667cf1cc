namespace Bralavia.ManageWPK.Domain.Dtos
{
    /// <summary>
    /// 
    /// </summary>
    public class FtpConfigurationDto
    {
        /// <summary>
        /// 
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string UserName { get; internal set; } = "<ftp-user>";

        /// <summary>
        /// 
        /// </summary>
        public string Password { get; internal set; } = "<ftp-password>";

        /// <summary>
        /// 
        /// </summary>
        public int Attempts { get; internal set; } = 5;

        /// <summary>
        /// 
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string RemotePath { get; set; }
    }
}
