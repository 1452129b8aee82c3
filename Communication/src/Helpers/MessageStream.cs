/*
 * Frames ServiceMessage values on a TCP connection and converts values to and from JTokens. All of
 * this goes through one static serializer that knows the Configuration and BackupPlan converters.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Communication.Common.Helpers
{
    /// <summary>
    /// Length-prefixed JSON messages over one TCP connection: a 4-byte length, then UTF-8 JSON.
    /// Writes may come from several threads; reads from one.
    /// </summary>
    public sealed class MessageStream : IDisposable
    {
        /// <summary>
        /// 64 MiB, or 67,108,864 bytes; a length prefix that is larger or negative is rejected
        /// before any buffer is allocated.
        /// </summary>
        private const int maxMessageLength = 64 * 1024 * 1024;

        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new ConfigurationConverter(), new BackupPlanConverter() }
        });

        private readonly TcpClient client;
        private readonly BinaryReader reader;
        private readonly BinaryWriter writer;
        private readonly object writeLock = new object();

        public MessageStream(TcpClient client)
        {
            this.client = client;
            var stream = client.GetStream();
            reader = new BinaryReader(stream);
            writer = new BinaryWriter(stream);
        }

        public void Write(ServiceMessage message)
        {
            // Serialization happens outside the lock; the lock only keeps one message's length and
            // bytes together when several threads write at once.
            var data = Encoding.UTF8.GetBytes(JObject.FromObject(message, serializer).ToString(Formatting.None));
            lock (writeLock)
            {
                // BinaryWriter writes the int as 4 little-endian bytes, so a 10-byte body goes out
                // as 14 bytes.
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
            }
        }

        /// <summary>
        /// Blocks until a whole message arrives; throws EndOfStreamException when the other side closes.
        /// </summary>
        public ServiceMessage Read()
        {
            var length = reader.ReadInt32();
            if (length < 0 || length > maxMessageLength)
            {
                throw new InvalidDataException("Неверная длина сообщения: " + length);
            }
            var data = reader.ReadBytes(length);
            // ReadBytes returns fewer bytes than asked when the connection ends mid-message.
            if (data.Length < length)
            {
                throw new EndOfStreamException();
            }
            return JObject.Parse(Encoding.UTF8.GetString(data)).ToObject<ServiceMessage>(serializer);
        }

        public static JToken ToToken(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
        }

        public static object FromToken(JToken token, Type type)
        {
            // A missing token and a JSON null both give null.
            return token == null || token.Type == JTokenType.Null ? null : token.ToObject(type, serializer);
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
