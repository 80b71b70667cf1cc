/*
 * Formats a packet type as at least six digits, so 42 becomes 000042; larger numbers keep all
 * their digits.
 */
namespace Bralavia.ManageWPK.Domain.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public static class PacketTypeHelper
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="packetType"></param>
        /// <returns></returns>
        public static string Format(int packetType)
        {
            return packetType.ToString("000000");
        }
    }
}
