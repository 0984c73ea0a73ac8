/*
 * Carries a command and a raw byte payload across a pipe, turning the whole message into UTF-8
 * JSON and back with Newtonsoft.Json.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace PrivoDorHelper
{
    class PipeMessage
    {
        public string Command { get; set; }
        /// <summary>
        /// Newtonsoft.Json writes a byte array as a base64 string, so binary payloads survive the
        /// JSON round trip.
        /// </summary>
        public byte[] Payload { get; set; }

        public byte[] GetSerializedBytes()
        {
            return Encoding.UTF8.GetBytes(Serialize());
        }

        string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static PipeMessage Deserialize(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            return Deserialize(Encoding.UTF8.GetString(bytes));
        }

        static PipeMessage Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<PipeMessage>(json);

        }
    }
}
