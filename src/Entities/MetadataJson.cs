/*
 * Holds the package description stored as metadata.json, with its JSON round trip and a
 * consistency check. Location ties the packet type and version to a relative folder: the packet
 * type padded to six digits, then the version. The unpack and upload services use this as their
 * folder layout.
 */
using System.IO;
using Newtonsoft.Json;
using Bralavia.ManageWPK.Domain.Helpers;

namespace Bralavia.ManageWPK.Domain.Entities
{
    /// <summary>
    /// 
    /// </summary>
    public class MetadataJson
    {
        /// <summary>
        /// 
        /// </summary>
        public string ExeName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int PacketType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int NumFiles { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="packetType"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string GetLocation(int packetType, string version)
        {
            // For packet type 42 and version 1.2.3 this yields 000042\1.2.3.
            string packetFolder = PacketTypeHelper.Format(packetType);

            return $@"{packetFolder}\{version}";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Location must match the value recomputed from PacketType and Version, ignoring case,
            // so a file whose fields disagree is rejected; NumFiles is not checked here.
            return !string.IsNullOrWhiteSpace(this.ExeName) &&
                   !string.IsNullOrWhiteSpace(this.Version) &&
                   this.PacketType >= 0 &&
                   !string.IsNullOrWhiteSpace(this.Location) &&
                   string.Compare(this.Location, GetLocation(this.PacketType, this.Version), ignoreCase: true) == 0;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static MetadataJson Deserialize(string fileName)
        {
            // Reads the whole file and lets Json.NET map properties by name.
            return JsonConvert.DeserializeObject<MetadataJson>(File.ReadAllText(fileName));
        }
    }
}
