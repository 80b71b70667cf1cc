namespace Bralavia.ManageWPK.Domain.Interfaces
{
    /// <summary>
    /// 
    /// </summary>
    public interface IZipAdapter
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationFileName"></param>
        /// <returns></returns>
        bool Compress(string sourcePath, string destinationFileName);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourcePaths"></param>
        /// <param name="destinationFileName"></param>
        /// <returns></returns>
        bool Compress(string[] sourcePaths, string destinationFileName);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destinationPath"></param>
        /// <returns></returns>
        bool Uncompress(string sourceFileName, string destinationPath);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destinationPath"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        bool Uncompress(string sourceFileName, string destinationPath, string pattern);
    }
}
