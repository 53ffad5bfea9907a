// Replacement for MQTTnet 4, whose net48 builds are not served here (only MQTTnet 5.x is, without
// net48). This file: the MQTT 3.1.1 client over TCP, its options and its event arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MQTTnet.Client
{
    public interface IMqttClient : IDisposable
    {
        /// <summary>Raised once the broker has accepted the connection.</summary>
        event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;

        /// <summary>Raised once when an accepted connection ends, whoever ended it.</summary>
        event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;

        /// <summary>Raised for each PUBLISH the broker sends; it is acknowledged after the handlers ran.</summary>
        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        /// <summary>Connects and waits for the CONNACK; fails when the broker refuses.</summary>
        Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default);

        /// <summary>Sends a SUBSCRIBE and waits for its SUBACK.</summary>
        Task SubscribeAsync(MqttClientSubscribeOptions options, CancellationToken cancellationToken = default);

        /// <summary>Sends a PUBLISH and waits for its acknowledgements (none, PUBACK, or PUBREC then PUBCOMP).</summary>
        Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default);

        /// <summary>Sends DISCONNECT and closes the connection; does nothing when not connected.</summary>
        Task DisconnectAsync();
    }

    public sealed class MqttClientConnectedEventArgs : EventArgs
    {
        internal MqttClientConnectedEventArgs() { }
    }

    public sealed class MqttClientDisconnectedEventArgs : EventArgs
    {
        internal MqttClientDisconnectedEventArgs() { }
    }

    public sealed class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        internal MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage message) { ApplicationMessage = message; }

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public sealed class MqttClientOptions
    {
        internal string Host { get; set; }
        internal int Port { get; set; } = 1883;
        internal string UserName { get; set; }
        internal string Password { get; set; }
        internal string ClientId { get; set; } = "mqttnet" + Guid.NewGuid().ToString("N").Substring(0, 16);
        internal TimeSpan KeepAlive { get; set; } = TimeSpan.FromSeconds(10);
        internal TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
    }

    public sealed class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithTcpServer(string host, int port = 1883)
        {
            options.Host = host;
            options.Port = port;
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string userName, string password)
        {
            options.UserName = userName;
            options.Password = password;
            return this;
        }

        public MqttClientOptions Build()
        {
            if (string.IsNullOrEmpty(options.Host)) throw new ArgumentException("No broker address (WithTcpServer).");
            return options;
        }
    }

    public sealed class MqttClientSubscribeOptions
    {
        internal List<MqttTopicFilterBuilder> TopicFilters { get; } = new List<MqttTopicFilterBuilder>();
    }

    public sealed class MqttClientSubscribeOptionsBuilder
    {
        private readonly MqttClientSubscribeOptions options = new MqttClientSubscribeOptions();

        public MqttClientSubscribeOptionsBuilder WithTopicFilter(Action<MqttTopicFilterBuilder> topicFilterBuilder)
        {
            var filter = new MqttTopicFilterBuilder();
            topicFilterBuilder(filter);
            if (string.IsNullOrEmpty(filter.Topic)) throw new MQTTnet.Exceptions.MqttProtocolViolationException("Topic is not set.");
            options.TopicFilters.Add(filter);
            return this;
        }

        public MqttClientSubscribeOptions Build() => options;
    }

    internal sealed class MqttClient : IMqttClient
    {
        private readonly object sync = new object();
        private readonly Dictionary<int, TaskCompletionSource<MqttPacket>> pending = new Dictionary<int, TaskCompletionSource<MqttPacket>>();
        private readonly HashSet<int> receivedQos2 = new HashSet<int>();
        private TcpClient tcp;
        private MqttChannel channel;
        private CancellationTokenSource stop;
        private Task dispatch = Task.CompletedTask;
        private int connected;
        private int nextId;

        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        public async Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (Volatile.Read(ref connected) == 1) throw new InvalidOperationException("The client is already connected.");

            TcpClient client = null;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(options.Timeout);
                // Closing the socket is what ends a pending connect or read on net48.
                using (timeout.Token.Register(() => client?.Close()))
                {
                    try
                    {
                        client = await OpenAsync(options.Host, options.Port, timeout.Token).ConfigureAwait(false);
                        client.NoDelay = true;
                        var ch = new MqttChannel(client.GetStream());
                        await ch.WriteAsync(ConnectPacket(options)).ConfigureAwait(false);
                        MqttPacket connAck = await ch.ReadAsync().ConfigureAwait(false);
                        if (connAck == null || connAck.Type != PacketType.ConnAck || connAck.Body.Length < 2)
                            throw new IOException("The broker closed the connection without a CONNACK.");
                        int code = connAck.Body[1];
                        if (code != 0)
                            throw new InvalidOperationException($"Connecting with MQTT server failed: {RefusalText(code)} (CONNACK return code {code}).");

                        lock (sync)
                        {
                            tcp = client;
                            channel = ch;
                            stop = new CancellationTokenSource();
                            receivedQos2.Clear();
                            dispatch = Task.CompletedTask;
                        }
                        Volatile.Write(ref connected, 1);
                    }
                    catch (Exception e)
                    {
                        client?.Close();
                        if (timeout.IsCancellationRequested)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            throw new TimeoutException($"No answer from the MQTT broker at {options.Host}:{options.Port} within {options.Timeout.TotalSeconds:0} s.", e);
                        }
                        throw;
                    }
                }
            }

            MqttChannel opened = channel;
            CancellationToken stopToken = stop.Token;
            _ = Task.Run(() => ReadLoopAsync(opened));
            _ = Task.Run(() => KeepAliveLoopAsync(opened, options.KeepAlive, stopToken));
            await MqttEvents.RaiseAsync(ConnectedAsync, new MqttClientConnectedEventArgs()).ConfigureAwait(false);
        }

        private static async Task<TcpClient> OpenAsync(string host, int port, CancellationToken token)
        {
            IPAddress[] addresses = IPAddress.TryParse(host, out IPAddress ip)
                ? new[] { ip }
                : (await Dns.GetHostAddressesAsync(host).ConfigureAwait(false)).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).ToArray();
            Exception last = new IOException($"{host} has no address.");
            foreach (IPAddress address in addresses)
            {
                token.ThrowIfCancellationRequested();
                var client = new TcpClient(address.AddressFamily);
                try
                {
                    using (token.Register(() => client.Close()))
                        await client.ConnectAsync(address, port).ConfigureAwait(false);
                    return client;
                }
                catch (Exception e)
                {
                    client.Close();
                    last = e;
                }
            }
            throw last;
        }

        private static byte[] ConnectPacket(MqttClientOptions options)
        {
            bool hasUser = !string.IsNullOrEmpty(options.UserName);
            bool hasPassword = hasUser && options.Password != null;    // 3.1.1: no password without a user name
            int flags = 0x02 | (hasUser ? 0x80 : 0) | (hasPassword ? 0x40 : 0);   // clean session
            var w = new PacketWriter().String("MQTT").Byte(4).Byte(flags).UInt16((int)options.KeepAlive.TotalSeconds).String(options.ClientId);
            if (hasUser) w.String(options.UserName);
            if (hasPassword) w.String(options.Password);
            return w.ToPacket(PacketType.Connect << 4);
        }

        private static string RefusalText(int code)
        {
            switch (code)
            {
                case 1: return "unacceptable protocol version";
                case 2: return "identifier rejected";
                case 3: return "server unavailable";
                case 4: return "bad user name or password";
                case 5: return "not authorized";
                default: return "refused";
            }
        }

        public async Task SubscribeAsync(MqttClientSubscribeOptions options, CancellationToken cancellationToken = default)
        {
            if (options == null || options.TopicFilters.Count == 0) throw new ArgumentException("No topic filter to subscribe to.");
            MqttChannel ch = ConnectedChannel();
            int id = NewId(out TaskCompletionSource<MqttPacket> ack);
            var w = new PacketWriter().UInt16(id);
            foreach (MqttTopicFilterBuilder filter in options.TopicFilters)
                w.String(filter.Topic).Byte((int)filter.QualityOfServiceLevel);
            await ch.WriteAsync(w.ToPacket((PacketType.Subscribe << 4) | 0x02)).ConfigureAwait(false);
            // The SUBACK holds the granted QoS per filter, 0x80 for a refused one; like MQTTnet 4 this
            // does not throw for a refused filter.
            await AwaitAsync(ack, id, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default)
        {
            if (applicationMessage == null) throw new ArgumentNullException(nameof(applicationMessage));
            MqttChannel ch = ConnectedChannel();
            int qos = (int)applicationMessage.QualityOfServiceLevel;
            if (qos == 0)
            {
                await ch.WriteAsync(MqttChannel.Publish(applicationMessage, 0, 0, applicationMessage.Retain)).ConfigureAwait(false);
                return;
            }
            int id = NewId(out TaskCompletionSource<MqttPacket> ack);
            await ch.WriteAsync(MqttChannel.Publish(applicationMessage, qos, id, applicationMessage.Retain)).ConfigureAwait(false);
            MqttPacket reply = await AwaitAsync(ack, id, cancellationToken).ConfigureAwait(false);
            if (qos == 2)
            {
                if (reply.Type != PacketType.PubRec) throw new IOException("Expected PUBREC for a QoS 2 publish.");
                TaskCompletionSource<MqttPacket> complete = Expect(id);
                await ch.WriteAsync(MqttChannel.Ack(0x62, id)).ConfigureAwait(false);    // PUBREL
                await AwaitAsync(complete, id, cancellationToken).ConfigureAwait(false);  // PUBCOMP
            }
        }

        public async Task DisconnectAsync()
        {
            // Marked closed first, so the read loop seeing the broker hang up raises nothing and
            // DisconnectedAsync has run when this task completes.
            if (Interlocked.Exchange(ref connected, 0) == 0) return;
            try { await channel.WriteAsync(MqttChannel.Disconnect).ConfigureAwait(false); }
            catch (Exception) { /* the connection is going anyway */ }
            await ShutdownAsync(true).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _ = CloseAsync(false);
        }

        private MqttChannel ConnectedChannel()
        {
            MqttChannel ch = channel;
            if (Volatile.Read(ref connected) == 0 || ch == null) throw new InvalidOperationException("The MQTT client is not connected.");
            return ch;
        }

        /// <summary>A free packet identifier, with the waiter for its answer.</summary>
        private int NewId(out TaskCompletionSource<MqttPacket> ack)
        {
            lock (sync)
            {
                int id;
                do { nextId = nextId % 65535 + 1; id = nextId; } while (pending.ContainsKey(id));
                ack = new TaskCompletionSource<MqttPacket>(TaskCreationOptions.RunContinuationsAsynchronously);
                pending[id] = ack;
                return id;
            }
        }

        private TaskCompletionSource<MqttPacket> Expect(int id)
        {
            var ack = new TaskCompletionSource<MqttPacket>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (sync) pending[id] = ack;
            return ack;
        }

        private async Task<MqttPacket> AwaitAsync(TaskCompletionSource<MqttPacket> ack, int id, CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(() => ack.TrySetCanceled()))
            {
                try
                {
                    return await ack.Task.ConfigureAwait(false);
                }
                finally
                {
                    lock (sync)
                    {
                        if (pending.TryGetValue(id, out var current) && current == ack) pending.Remove(id);
                    }
                }
            }
        }

        private void Complete(MqttPacket packet)
        {
            TaskCompletionSource<MqttPacket> ack;
            lock (sync)
            {
                if (!pending.TryGetValue(packet.Id, out ack)) return;
                pending.Remove(packet.Id);
            }
            ack.TrySetResult(packet);
        }

        private async Task ReadLoopAsync(MqttChannel ch)
        {
            try
            {
                while (true)
                {
                    MqttPacket packet = await ch.ReadAsync().ConfigureAwait(false);
                    if (packet == null) break;
                    switch (packet.Type)
                    {
                        case PacketType.Publish:
                            Receive(ch, packet);
                            break;
                        case PacketType.PubAck:
                        case PacketType.PubComp:
                        case PacketType.SubAck:
                        case PacketType.UnsubAck:
                            Complete(packet);
                            break;
                        case PacketType.PubRec:
                            bool known;
                            lock (sync) known = pending.ContainsKey(packet.Id);
                            if (known) Complete(packet);
                            else await ch.WriteAsync(MqttChannel.Ack(0x62, packet.Id)).ConfigureAwait(false);
                            break;
                        case PacketType.PubRel:
                            lock (sync) receivedQos2.Remove(packet.Id);
                            await ch.WriteAsync(MqttChannel.Ack(PacketType.PubComp << 4, packet.Id)).ConfigureAwait(false);
                            break;
                        case PacketType.PingResp:
                            break;
                        default:
                            throw new InvalidDataException($"Unexpected packet type {packet.Type} from the broker.");
                    }
                }
            }
            catch (Exception)
            {
                // A reset or malformed stream ends the connection like a close.
            }
            if (channel == ch) await CloseAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Hands an incoming PUBLISH to the handlers in arrival order, off the read loop (so a handler
        /// may itself publish and wait), then acknowledges it as its QoS demands.
        /// </summary>
        private void Receive(MqttChannel ch, MqttPacket packet)
        {
            MqttApplicationMessage message = MqttChannel.ParsePublish(packet, out int id);
            int qos = (int)message.QualityOfServiceLevel;
            bool deliver = true;
            if (qos == 2) lock (sync) deliver = receivedQos2.Add(id);    // a resent QoS 2 message is delivered once
            dispatch = dispatch.ContinueWith(async _ =>
            {
                if (deliver)
                    await MqttEvents.RaiseAsync(ApplicationMessageReceivedAsync, new MqttApplicationMessageReceivedEventArgs(message)).ConfigureAwait(false);
                try
                {
                    if (qos == 1) await ch.WriteAsync(MqttChannel.Ack(PacketType.PubAck << 4, id)).ConfigureAwait(false);
                    else if (qos == 2) await ch.WriteAsync(MqttChannel.Ack(PacketType.PubRec << 4, id)).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The read loop sees the broken connection and closes it.
                }
            }, TaskScheduler.Default).Unwrap();
        }

        /// <summary>Sends PINGREQ when idle for the keep-alive period; closes when no answer comes within another.</summary>
        private async Task KeepAliveLoopAsync(MqttChannel ch, TimeSpan keepAlive, CancellationToken token)
        {
            long period = (long)keepAlive.TotalMilliseconds;
            if (period <= 0) return;
            long pingSent = -1;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(1000, period / 2)), token).ConfigureAwait(false);
                    long now = MqttChannel.Now;
                    if (pingSent >= 0 && ch.LastRead >= pingSent) pingSent = -1;     // answered
                    if (pingSent >= 0)
                    {
                        if (now - pingSent >= period) break;                             // broker silent: connection lost
                    }
                    else if (now - ch.LastWrite >= period || now - ch.LastRead >= period)
                    {
                        pingSent = now;
                        await ch.WriteAsync(MqttChannel.PingReq).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
                // Cancelled by the close, or the write failed.
            }
            if (!token.IsCancellationRequested && channel == ch) await CloseAsync(true).ConfigureAwait(false);
        }

        private async Task CloseAsync(bool raise)
        {
            if (Interlocked.Exchange(ref connected, 0) == 1) await ShutdownAsync(raise).ConfigureAwait(false);
        }

        private async Task ShutdownAsync(bool raise)
        {
            List<TaskCompletionSource<MqttPacket>> waiting;
            lock (sync)
            {
                stop?.Cancel();
                tcp?.Close();
                waiting = pending.Values.ToList();
                pending.Clear();
            }
            foreach (var ack in waiting) ack.TrySetException(new IOException("The MQTT connection closed."));
            if (raise) await MqttEvents.RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs()).ConfigureAwait(false);
        }
    }
}
