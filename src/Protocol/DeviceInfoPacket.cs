/*
 * Typed fields of a device information message, including the Mode and BaudRate values that the
 * presenter reads from device info packets.
 */
using Newtonsoft.Json;

namespace DORVOTIA.Protocol
{
    internal sealed class DeviceInfoPacket
    {
        public int PkgID { get; set; }

        public string DevName { get; set; }

        public string DevVer { get; set; }

        public int Mode { get; set; }

        public int TotalRec { get; set; }

        public int Used { get; set; }

        public int BaudRate { get; set; }

        /// <summary>
        /// When null, ChartParam is left out of serialized JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ChartParam { get; set; }
    }
}
