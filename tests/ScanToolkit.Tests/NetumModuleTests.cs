using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetumModule;
using Xunit;

namespace ScanToolkit.Tests
{
    public class SocketTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private static TcpListener Listen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

        [Fact]
        public void ServerAcceptsReceivesExactBytesAndStops()
        {
            var free = Listen();
            int port = PortOf(free);
            free.Stop();

            var server = new SimpleServer(port);
            var listen = new ManualResetEventSlim();
            var connect = new ManualResetEventSlim();
            var disconnect = new ManualResetEventSlim();
            var received = new BlockingCollection<byte[]>();
            server.OnListenEvent += (s, e) => listen.Set();
            server.OnConnectEvent += (s, e) => connect.Set();
            server.OnDisconnectEvent += (s, e) => disconnect.Set();
            server.OnReceivedEvent += (s, e) => received.Add(e.Data);
            server.Active();
            try
            {
                Assert.True(listen.Wait(Wait));
                Assert.True(server.Listening);
                byte[] scan = Encoding.ASCII.GetBytes("6901234567892\r");
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    Assert.True(connect.Wait(Wait));
                    Assert.Equal(1, server.ActiveConnections);
                    client.GetStream().Write(scan, 0, scan.Length);
                    Assert.True(received.TryTake(out byte[] data, Wait));
                    Assert.Equal(scan, data);
                }
                Assert.True(disconnect.Wait(Wait));
                Assert.Equal(0, server.ActiveConnections);
            }
            finally
            {
                server.DeActive();
            }
            Assert.False(server.Listening);
        }

        [Fact]
        public void ClientReceivesAndReconnectsUntilDisconnect()
        {
            var listener = Listen();
            var client = new SimpleClient("127.0.0.1", PortOf(listener)) { IsReconnection = true };
            var connect = new ManualResetEventSlim();
            var disconnect = new ManualResetEventSlim();
            var reconnect = new ManualResetEventSlim();
            int reconnects = 0;
            var received = new BlockingCollection<byte[]>();
            client.OnConnectEvent += (s, e) => connect.Set();
            client.OnDisconnectEvent += (s, e) => disconnect.Set();
            client.OnReconnectEvent += (s, e) => { Interlocked.Increment(ref reconnects); reconnect.Set(); };
            client.OnReceivedEvent += (s, e) => received.Add(e.Data);
            client.Connect();
            try
            {
                Assert.True(SpinWait.SpinUntil(listener.Pending, Wait));
                using (var peer = listener.AcceptTcpClient())
                {
                    Assert.True(connect.Wait(Wait));
                    Assert.True(client.Connected);
                    byte[] hello = Encoding.ASCII.GetBytes("hello");
                    peer.GetStream().Write(hello, 0, hello.Length);
                    Assert.True(received.TryTake(out byte[] data, Wait));
                    Assert.Equal(hello, data);
                    listener.Stop();
                }
                Assert.True(disconnect.Wait(Wait));
                Assert.True(reconnect.Wait(Wait));
                Assert.False(client.Connected);

                client.Disconnect();
                Thread.Sleep(300);
                int count = Volatile.Read(ref reconnects);
                Thread.Sleep(2500);
                Assert.Equal(count, Volatile.Read(ref reconnects));
            }
            finally
            {
                client.Disconnect();
                listener.Stop();
            }
        }
    }

    public class DeviceAndCommandTests
    {
        [Fact]
        public void SerialPortThatDoesNotExistReportsError()
        {
            var reader = new ReceiveClient();
            var error = new ManualResetEventSlim();
            reader.OnMessagedEvent += (s, e) => { if (e.Exception != null && e.Message.Contains("COM250")) error.Set(); };
            reader.OpenConnect(250, 9600, 8);
            Assert.False(reader.Connected);
            Assert.True(error.Wait(TimeSpan.FromSeconds(5)));
            reader.CloseConnect();
        }

        [Fact]
        public void CommandLineFlagsFoundByNameAndAlias()
        {
            var byName = new CLIManager(new[] { "-multi", "--Portable", "/sandbox", "file.txt" });
            byName.ParseCommands();
            Assert.True(byName.IsCommandExist("multi", "m"));
            Assert.True(byName.IsCommandExist("portable", "p"));
            Assert.True(byName.IsCommandExist("SANDBOX"));
            Assert.False(byName.IsCommandExist("silent", "s"));
            Assert.False(byName.IsCommandExist("file.txt"));

            var byAlias = new CLIManager(new[] { "/M", "-p" });
            byAlias.ParseCommands();
            Assert.True(byAlias.IsCommandExist("multi", "m"));
            Assert.True(byAlias.IsCommandExist("portable", "p"));
            Assert.False(byAlias.IsCommandExist("sandbox"));
        }

        [Fact]
        public void NetshMissingGivesEmptyResults()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) return; // netsh exists on Windows
            Assert.Empty(NetshCommand.WlanShowProfile());
            Assert.Equal("", NetshCommand.GetPasswordBySSId("Office"));
        }
    }
}
