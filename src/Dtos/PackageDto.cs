namespace Bralavia.ManageWPK.Domain.Dtos
{
    /// <summary>
    /// 
    /// </summary>
    public class PackageDto
    {
        /// <summary>
        /// 
        /// </summary>
        public string ExeName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int PacketType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string DestinationPath { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string PackageExtension { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string WpkName { get; set; }
    }
}
