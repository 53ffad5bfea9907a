// Replacement for MQTTnet 4, whose net48 builds are not served here (only MQTTnet 5.x is, without
// net48). This file: the MQTT 3.1.1 broker over TCP and its options. Every session is clean
// (nothing is kept after a disconnect); retained messages and last wills are not kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MQTTnet.Protocol;

namespace MQTTnet.Server
{
    public sealed class MqttServerOptions
    {
        internal int Port { get; set; } = 1883;
    }

    public sealed class MqttServerOptionsBuilder
    {
        private readonly MqttServerOptions options = new MqttServerOptions();

        /// <summary>Listens on port 1883 of every IPv4 interface.</summary>
        public MqttServerOptionsBuilder WithDefaultEndpoint()
        {
            options.Port = 1883;
            return this;
        }

        /// <summary>Listens on this port instead of 1883.</summary>
        public MqttServerOptionsBuilder WithDefaultEndpointPort(int port)
        {
            options.Port = port;
            return this;
        }

        public MqttServerOptions Build() => options;
    }

    /// <summary>A CONNECT to check. Leave ReasonCode at Success to accept it; any other value refuses it.</summary>
    public sealed class ValidatingConnectionEventArgs : EventArgs
    {
        internal ValidatingConnectionEventArgs(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        /// <summary>The user name the client sent, or null.</summary>
        public string UserName { get; }

        /// <summary>The password the client sent (as UTF-8), or null.</summary>
        public string Password { get; }

        /// <summary>BadUserNameOrPassword answers CONNACK return code 4; NotAuthorized (and any other refusal) 5.</summary>
        public MqttConnectReasonCode ReasonCode { get; set; } = MqttConnectReasonCode.Success;
    }

    public sealed class MqttServer
    {
        private readonly MqttServerOptions options;
        private readonly object sync = new object();
        private readonly Dictionary<string, BrokerSession> sessions = new Dictionary<string, BrokerSession>();
        private readonly HashSet<TcpClient> clients = new HashSet<TcpClient>();
        private TcpListener listener;

        internal MqttServer(MqttServerOptions options)
        {
            this.options = options ?? new MqttServerOptions();
        }

        /// <summary>Raised for each CONNECT before it is accepted.</summary>
        public event Func<ValidatingConnectionEventArgs, Task> ValidatingConnectionAsync;

        /// <summary>Starts listening; fails when the port cannot be bound.</summary>
        public Task StartAsync()
        {
            lock (sync)
            {
                if (listener != null) throw new InvalidOperationException("The MQTT server is already started.");
                var l = new TcpListener(IPAddress.Any, options.Port);
                l.Start();
                listener = l;
                _ = Task.Run(() => AcceptLoopAsync(l));
            }
            return Task.CompletedTask;
        }

        /// <summary>Stops listening and closes every connection; does nothing when not started.</summary>
        public Task StopAsync()
        {
            List<TcpClient> open;
            lock (sync)
            {
                listener?.Stop();
                listener = null;
                open = clients.ToList();
                clients.Clear();
                sessions.Clear();
            }
            foreach (TcpClient client in open) client.Close();
            return Task.CompletedTask;
        }

        private async Task AcceptLoopAsync(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await l.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    lock (sync) if (listener != l) return;   // stopped
                    continue;
                }
                lock (sync)
                {
                    if (listener != l) { client.Close(); return; }
                    clients.Add(client);
                }
                client.NoDelay = true;
                _ = Task.Run(() => new BrokerSession(this, client).RunAsync());
            }
        }

        internal async Task<int> ValidateAsync(string userName, string password)
        {
            var args = new ValidatingConnectionEventArgs(userName, password);
            Func<ValidatingConnectionEventArgs, Task> handlers = ValidatingConnectionAsync;
            if (handlers != null)
            {
                try
                {
                    foreach (Func<ValidatingConnectionEventArgs, Task> handler in handlers.GetInvocationList())
                        await handler(args).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return 3;   // server unavailable
                }
            }
            switch (args.ReasonCode)
            {
                case MqttConnectReasonCode.Success: return 0;
                case MqttConnectReasonCode.BadUserNameOrPassword: return 4;
                default: return 5;
            }
        }

        /// <summary>Makes the session the one for its client id; an older session with that id is closed.</summary>
        internal bool Register(BrokerSession session)
        {
            BrokerSession old;
            lock (sync)
            {
                if (listener == null) return false;
                sessions.TryGetValue(session.ClientId, out old);
                sessions[session.ClientId] = session;
            }
            old?.Close();
            return true;
        }

        internal void Remove(BrokerSession session)
        {
            lock (sync)
            {
                clients.Remove(session.Client);
                if (session.ClientId != null && sessions.TryGetValue(session.ClientId, out var current) && current == session)
                    sessions.Remove(session.ClientId);
            }
        }

        /// <summary>Sends the message to every session with a matching filter, at min(its QoS, the granted QoS).</summary>
        internal async Task RouteAsync(MqttApplicationMessage message)
        {
            BrokerSession[] targets;
            lock (sync) targets = sessions.Values.ToArray();
            foreach (BrokerSession target in targets)
            {
                int granted = target.GrantedQos(message.Topic);
                if (granted >= 0)
                    await target.SendAsync(message, Math.Min(granted, (int)message.QualityOfServiceLevel)).ConfigureAwait(false);
            }
        }
    }

    /// <summary>One client connection of the broker.</summary>
    internal sealed class BrokerSession
    {
        private readonly MqttServer server;
        private readonly MqttChannel channel;
        private readonly object sync = new object();
        private readonly Dictionary<string, int> subscriptions = new Dictionary<string, int>();
        private readonly HashSet<int> inflight = new HashSet<int>();       // our QoS 1/2 sends awaiting PUBACK/PUBCOMP
        private readonly HashSet<int> receivedQos2 = new HashSet<int>();   // their QoS 2 sends awaiting PUBREL
        private int nextId;
        private volatile bool closed;

        public BrokerSession(MqttServer server, TcpClient client)
        {
            this.server = server;
            Client = client;
            channel = new MqttChannel(client.GetStream());
        }

        public TcpClient Client { get; }
        public string ClientId { get; private set; }

        public void Close()
        {
            closed = true;
            Client.Close();
        }

        public async Task RunAsync()
        {
            try
            {
                Task<MqttPacket> first = channel.ReadAsync();
                if (await Task.WhenAny(first, Task.Delay(TimeSpan.FromSeconds(10))).ConfigureAwait(false) != first) return;
                MqttPacket connect = await first.ConfigureAwait(false);
                if (connect == null || connect.Type != PacketType.Connect) return;
                int keepAlive = await AcceptAsync(connect).ConfigureAwait(false);
                if (keepAlive < 0) return;
                if (keepAlive > 0) _ = Task.Run(() => WatchAsync(keepAlive * 1500L));
                while (!closed)
                {
                    MqttPacket packet = await channel.ReadAsync().ConfigureAwait(false);
                    if (packet == null || !await HandleAsync(packet).ConfigureAwait(false)) break;
                }
            }
            catch (Exception)
            {
                // A reset, a malformed packet or a protocol violation closes the connection.
            }
            finally
            {
                closed = true;
                server.Remove(this);
                Client.Close();
            }
        }

        /// <summary>Answers the CONNECT; the client's keep-alive in seconds, or -1 when refused.</summary>
        private async Task<int> AcceptAsync(MqttPacket connect)
        {
            var r = new PacketReader(connect.Body);
            string protocol = r.String();
            int level = r.Byte();
            int flags = r.Byte();
            int keepAlive = r.UInt16();
            if (!(protocol == "MQTT" && level == 4) && !(protocol == "MQIsdp" && level == 3))
            {
                await channel.WriteAsync(ConnAck(1)).ConfigureAwait(false);
                return -1;
            }
            if ((flags & 0x01) != 0) return -1;      // reserved bit set
            string clientId = r.String();
            if ((flags & 0x04) != 0) { r.String(); r.Binary(); }     // last will: read, not kept
            string userName = (flags & 0x80) != 0 ? r.String() : null;
            string password = (flags & 0x40) != 0 ? System.Text.Encoding.UTF8.GetString(r.Binary()) : null;
            if (clientId.Length == 0)
            {
                if ((flags & 0x02) == 0)
                {
                    await channel.WriteAsync(ConnAck(2)).ConfigureAwait(false);
                    return -1;
                }
                clientId = "auto-" + Guid.NewGuid().ToString("N");
            }
            int code = await server.ValidateAsync(userName, password).ConfigureAwait(false);
            if (code == 0)
            {
                ClientId = clientId;
                if (!server.Register(this)) return -1;   // the server stopped meanwhile
            }
            await channel.WriteAsync(ConnAck(code)).ConfigureAwait(false);
            return code == 0 ? keepAlive : -1;
        }

        private static byte[] ConnAck(int code) => new byte[] { PacketType.ConnAck << 4, 2, 0, (byte)code };

        /// <summary>Handles one packet after CONNECT; false ends the connection.</summary>
        private async Task<bool> HandleAsync(MqttPacket packet)
        {
            switch (packet.Type)
            {
                case PacketType.Publish:
                {
                    MqttApplicationMessage message = MqttChannel.ParsePublish(packet, out int id);
                    if (!MqttTopic.IsValidTopicName(message.Topic)) return false;
                    int qos = (int)message.QualityOfServiceLevel;
                    bool route = true;
                    if (qos == 2) lock (sync) route = receivedQos2.Add(id);   // a resent QoS 2 message goes out once
                    if (route) await server.RouteAsync(message).ConfigureAwait(false);
                    if (qos == 1) await channel.WriteAsync(MqttChannel.Ack(PacketType.PubAck << 4, id)).ConfigureAwait(false);
                    if (qos == 2) await channel.WriteAsync(MqttChannel.Ack(PacketType.PubRec << 4, id)).ConfigureAwait(false);
                    return true;
                }
                case PacketType.PubRel:
                    lock (sync) receivedQos2.Remove(packet.Id);
                    await channel.WriteAsync(MqttChannel.Ack(PacketType.PubComp << 4, packet.Id)).ConfigureAwait(false);
                    return true;
                case PacketType.PubAck:
                case PacketType.PubComp:
                    lock (sync) inflight.Remove(packet.Id);
                    return true;
                case PacketType.PubRec:
                    await channel.WriteAsync(MqttChannel.Ack(0x62, packet.Id)).ConfigureAwait(false);   // PUBREL
                    return true;
                case PacketType.Subscribe:
                {
                    if (packet.Flags != 0x02) return false;
                    var r = new PacketReader(packet.Body);
                    int id = r.UInt16();
                    var w = new PacketWriter().UInt16(id);
                    do
                    {
                        string filter = r.String();
                        int qos = r.Byte();
                        if (qos > 2) return false;
                        if (MqttTopic.IsValidFilter(filter))
                        {
                            lock (sync) subscriptions[filter] = qos;
                            w.Byte(qos);
                        }
                        else
                        {
                            w.Byte(0x80);
                        }
                    } while (!r.AtEnd);
                    await channel.WriteAsync(w.ToPacket(PacketType.SubAck << 4)).ConfigureAwait(false);
                    return true;
                }
                case PacketType.Unsubscribe:
                {
                    if (packet.Flags != 0x02) return false;
                    var r = new PacketReader(packet.Body);
                    int id = r.UInt16();
                    do
                    {
                        string filter = r.String();
                        lock (sync) subscriptions.Remove(filter);
                    } while (!r.AtEnd);
                    await channel.WriteAsync(MqttChannel.Ack(PacketType.UnsubAck << 4, id)).ConfigureAwait(false);
                    return true;
                }
                case PacketType.PingReq:
                    await channel.WriteAsync(MqttChannel.PingResp).ConfigureAwait(false);
                    return true;
                default:   // DISCONNECT, or a packet a client may not send
                    return false;
            }
        }

        /// <summary>The highest QoS of this session's filters matching the topic, or -1 when none match.</summary>
        public int GrantedQos(string topic)
        {
            if (closed || ClientId == null) return -1;
            int granted = -1;
            lock (sync)
            {
                foreach (KeyValuePair<string, int> subscription in subscriptions)
                    if (subscription.Value > granted && MqttTopic.Matches(subscription.Key, topic))
                        granted = subscription.Value;
            }
            return granted;
        }

        public async Task SendAsync(MqttApplicationMessage message, int qos)
        {
            int id = 0;
            if (qos > 0)
            {
                lock (sync)
                {
                    if (inflight.Count >= 65535) return;      // the client acknowledges nothing: drop
                    do { nextId = nextId % 65535 + 1; } while (inflight.Contains(nextId));
                    id = nextId;
                    inflight.Add(id);
                }
            }
            try
            {
                await channel.WriteAsync(MqttChannel.Publish(message, qos, id, false)).ConfigureAwait(false);
            }
            catch (Exception)
            {
                Close();    // a broken subscriber must not stop the routing to the others
            }
        }

        /// <summary>Closes the connection when the client is silent for 1.5 times its keep-alive.</summary>
        private async Task WatchAsync(long limit)
        {
            while (!closed)
            {
                await Task.Delay(1000).ConfigureAwait(false);
                if (MqttChannel.Now - channel.LastRead > limit)
                {
                    Close();
                    return;
                }
            }
        }
    }
}
