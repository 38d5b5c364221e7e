/*
 * Builds outgoing request frames from anonymous objects that carry a PkgID and any extra fields.
 * BuildPacket serializes each object to JSON, encodes it as UTF-8, and appends one 0x0A byte as
 * the frame terminator.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace DORVOTIA.Protocol
{
    internal static class DeviceProtocolService
    {
        public static byte[] BuildGetDeviceInfo(string appVersion)
        {
            // Time uses the local clock in a fixed 24-hour year-month-day format.
            return BuildPacket(new
            {
                PkgID = 0,
                Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Ver = appVersion
            });
        }

        public static byte[] BuildGetAllRecords()
        {
            return BuildPacket(new { PkgID = 2 });
        }

        public static byte[] BuildClearAllRecords()
        {
            return BuildPacket(new { PkgID = 5 });
        }

        public static byte[] BuildHeartBeat()
        {
            return BuildPacket(new { PkgID = 8 });
        }

        public static byte[] BuildSetLanguage(string language)
        {
            return BuildPacket(new
            {
                PkgID = 9,
                Language = language
            });
        }

        private static byte[] BuildPacket(object data)
        {
            string jsonText = JsonConvert.SerializeObject(data);
            byte[] payload = Encoding.UTF8.GetBytes(jsonText);
            // One extra byte holds the terminator; e.g. {"PkgID":2} is 11 bytes, giving a 12-byte
            // frame ending in 0x0A.
            byte[] packet = new byte[payload.Length + 1];
            Buffer.BlockCopy(payload, 0, packet, 0, payload.Length);
            packet[payload.Length] = 0x0A;
            return packet;
        }
    }
}
