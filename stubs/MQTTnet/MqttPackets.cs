// Replacement for MQTTnet 4, whose net48 builds are not served here (only MQTTnet 5.x is, without
// net48). This file: the MQTT 3.1.1 wire format shared by the client and the broker - packet
// reading and writing on a stream, topic filter matching, and raising the Func<T, Task> events.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MQTTnet
{
    /// <summary>MQTT 3.1.1 control packet types (the high nibble of the first byte).</summary>
    internal static class PacketType
    {
        public const int Connect = 1, ConnAck = 2, Publish = 3, PubAck = 4, PubRec = 5, PubRel = 6, PubComp = 7,
            Subscribe = 8, SubAck = 9, Unsubscribe = 10, UnsubAck = 11, PingReq = 12, PingResp = 13, Disconnect = 14;
    }

    /// <summary>One received control packet: its first byte and its body (everything after the length).</summary>
    internal sealed class MqttPacket
    {
        public MqttPacket(byte header, byte[] body) { Header = header; Body = body; }
        public byte Header { get; }
        public byte[] Body { get; }
        public int Type => Header >> 4;
        public int Flags => Header & 0x0F;
        /// <summary>The packet identifier of PUBACK, PUBREC, PUBREL, PUBCOMP, SUBACK, UNSUBACK.</summary>
        public int Id => Body.Length >= 2 ? (Body[0] << 8) | Body[1] : 0;
    }

    /// <summary>
    /// A connection's byte stream: reads whole packets (one reader at a time) and writes whole packets
    /// (any number of writers, serialised). Remembers when it last read and wrote, for keep-alive.
    /// </summary>
    internal sealed class MqttChannel
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private readonly Stream stream;
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private readonly byte[] buffer = new byte[8192];
        private int bufferPos, bufferLen;
        private long lastRead = Now, lastWrite = Now;

        public MqttChannel(Stream stream) { this.stream = stream; }

        public static long Now => Clock.ElapsedMilliseconds;
        public long LastRead => Interlocked.Read(ref lastRead);
        public long LastWrite => Interlocked.Read(ref lastWrite);

        /// <summary>The next packet, or null when the peer closed the connection between packets.</summary>
        public async Task<MqttPacket> ReadAsync()
        {
            byte[] one = new byte[1];
            if (!await FillAsync(one, 1).ConfigureAwait(false)) return null;
            byte header = one[0];
            int length = 0;
            for (int i = 0, shift = 0; ; i++, shift += 7)
            {
                if (!await FillAsync(one, 1).ConfigureAwait(false)) throw new EndOfStreamException("The connection closed inside a packet.");
                length |= (one[0] & 0x7F) << shift;
                if ((one[0] & 0x80) == 0) break;
                if (i == 3) throw new InvalidDataException("Malformed remaining length.");
            }
            byte[] body = new byte[length];
            if (!await FillAsync(body, length).ConfigureAwait(false)) throw new EndOfStreamException("The connection closed inside a packet.");
            Interlocked.Exchange(ref lastRead, Now);
            return new MqttPacket(header, body);
        }

        private async Task<bool> FillAsync(byte[] target, int count)
        {
            int done = 0;
            while (done < count)
            {
                if (bufferPos == bufferLen)
                {
                    bufferPos = 0;
                    bufferLen = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                    if (bufferLen <= 0)
                    {
                        bufferLen = 0;
                        if (done == 0) return false;
                        throw new EndOfStreamException("The connection closed inside a packet.");
                    }
                }
                int n = Math.Min(count - done, bufferLen - bufferPos);
                Buffer.BlockCopy(buffer, bufferPos, target, done, n);
                bufferPos += n;
                done += n;
            }
            return true;
        }

        public async Task WriteAsync(byte[] packet)
        {
            await writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await stream.WriteAsync(packet, 0, packet.Length).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);
                Interlocked.Exchange(ref lastWrite, Now);
            }
            finally
            {
                writeLock.Release();
            }
        }

        // Packets both sides send.
        public static byte[] Ack(int header, int id) => new byte[] { (byte)header, 2, (byte)(id >> 8), (byte)id };
        public static readonly byte[] PingReq = { 0xC0, 0 };
        public static readonly byte[] PingResp = { 0xD0, 0 };
        public static readonly byte[] Disconnect = { 0xE0, 0 };

        /// <summary>A PUBLISH of the message at the given QoS (the broker passes retain false: it keeps no retained messages).</summary>
        public static byte[] Publish(MqttApplicationMessage message, int qos, int id, bool retain)
        {
            var w = new PacketWriter().String(message.Topic);
            if (qos > 0) w.UInt16(id);
            ArraySegment<byte> payload = message.PayloadSegment;
            w.Bytes(payload.Array, payload.Offset, payload.Count);
            return w.ToPacket((PacketType.Publish << 4) | (qos << 1) | (retain ? 1 : 0));
        }

        /// <summary>Reads a PUBLISH body; the packet identifier is 0 at QoS 0.</summary>
        public static MqttApplicationMessage ParsePublish(MqttPacket packet, out int id)
        {
            int qos = (packet.Flags >> 1) & 3;
            if (qos == 3) throw new InvalidDataException("PUBLISH with QoS 3.");
            var r = new PacketReader(packet.Body);
            string topic = r.String();
            id = qos > 0 ? r.UInt16() : 0;
            return new MqttApplicationMessage(topic, r.Rest(), (Protocol.MqttQualityOfServiceLevel)qos, (packet.Flags & 1) != 0);
        }
    }

    /// <summary>Builds one packet body, then frames it with the fixed header.</summary>
    internal sealed class PacketWriter
    {
        private readonly MemoryStream body = new MemoryStream();

        public PacketWriter Byte(int value) { body.WriteByte((byte)value); return this; }
        public PacketWriter UInt16(int value) { body.WriteByte((byte)(value >> 8)); body.WriteByte((byte)value); return this; }
        public PacketWriter Binary(byte[] value) { UInt16(value.Length); return Bytes(value, 0, value.Length); }
        public PacketWriter String(string value) => Binary(Encoding.UTF8.GetBytes(value ?? string.Empty));

        public PacketWriter Bytes(byte[] value, int offset, int count)
        {
            if (value != null) body.Write(value, offset, count);
            return this;
        }

        public byte[] ToPacket(int header)
        {
            var packet = new MemoryStream();
            packet.WriteByte((byte)header);
            long length = body.Length;
            if (length > 268435455) throw new InvalidOperationException("An MQTT packet holds at most 256 MB.");
            do
            {
                int digit = (int)(length % 128);
                length /= 128;
                packet.WriteByte((byte)(length > 0 ? digit | 0x80 : digit));
            } while (length > 0);
            body.WriteTo(packet);
            return packet.ToArray();
        }
    }

    /// <summary>Reads the fields of a packet body in order.</summary>
    internal sealed class PacketReader
    {
        private readonly byte[] data;
        private int pos;

        public PacketReader(byte[] data) { this.data = data; }

        public bool AtEnd => pos >= data.Length;

        public int Byte()
        {
            if (pos >= data.Length) throw new InvalidDataException("Packet too short.");
            return data[pos++];
        }

        public int UInt16() => (Byte() << 8) | Byte();

        public byte[] Binary()
        {
            int length = UInt16();
            if (pos + length > data.Length) throw new InvalidDataException("Packet too short.");
            byte[] value = new byte[length];
            Buffer.BlockCopy(data, pos, value, 0, length);
            pos += length;
            return value;
        }

        public string String() => Encoding.UTF8.GetString(Binary());

        public byte[] Rest()
        {
            byte[] value = new byte[data.Length - pos];
            Buffer.BlockCopy(data, pos, value, 0, value.Length);
            pos = data.Length;
            return value;
        }
    }

    /// <summary>Topic names and filters: '/' separates levels, '+' is one level, '#' the rest.</summary>
    internal static class MqttTopic
    {
        public static bool IsValidTopicName(string topic) =>
            !string.IsNullOrEmpty(topic) && topic.IndexOf('+') < 0 && topic.IndexOf('#') < 0 && topic.IndexOf('\0') < 0;

        public static bool IsValidFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter) || filter.IndexOf('\0') >= 0) return false;
            string[] levels = filter.Split('/');
            for (int i = 0; i < levels.Length; i++)
            {
                string level = levels[i];
                if (level.IndexOf('#') >= 0 && (level != "#" || i != levels.Length - 1)) return false;
                if (level.IndexOf('+') >= 0 && level != "+") return false;
            }
            return true;
        }

        public static bool Matches(string filter, string topic)
        {
            // Filters starting with a wildcard do not match topics starting with '$'.
            if (topic.StartsWith("$", StringComparison.Ordinal) && (filter.StartsWith("+", StringComparison.Ordinal) || filter.StartsWith("#", StringComparison.Ordinal)))
                return false;
            string[] f = filter.Split('/');
            string[] t = topic.Split('/');
            for (int i = 0; i < f.Length; i++)
            {
                if (f[i] == "#") return true;            // also matches the parent level: "a/#" matches "a"
                if (i >= t.Length) return false;
                if (f[i] != "+" && f[i] != t[i]) return false;
            }
            return f.Length == t.Length;
        }
    }

    internal static class MqttEvents
    {
        /// <summary>Awaits each handler in turn; a handler that throws does not stop the others or the connection.</summary>
        public static async Task RaiseAsync<T>(Func<T, Task> handlers, T args)
        {
            if (handlers == null) return;
            foreach (Func<T, Task> handler in handlers.GetInvocationList())
            {
                try
                {
                    Task task = handler(args);
                    if (task != null) await task.ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("MQTT event handler failed: " + e);
                }
            }
        }
    }
}
