namespace Bralavia.ManageWPK.Domain.Dtos
{
    /// <summary>
    /// 
    /// </summary>
    public class UnpackageDto
    {
        /// <summary>
        /// 
        /// </summary>
        public string SourceFileName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string DestinationPath { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool AddName { get; set; }
    }
}
