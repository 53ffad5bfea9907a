using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetumModule
{
    /// <summary>
    /// TCP 客户端：连接后在后台线程读取。IsReconnection 为 true 时，连接失败或断开后每隔一秒重试，
    /// 每次重试触发 OnReconnectEvent，直到 Disconnect。事件在后台线程上触发。
    /// </summary>
    public class SimpleClient
    {
        private const int RetryDelay = 1000;
        private readonly string host;
        private readonly int port;
        private readonly object sync = new object();
        private CancellationTokenSource session;
        private Socket socket;
        private volatile bool connected;
        private volatile bool isReconnection;

        public SimpleClient(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public event EventHandler<SocketMessagedEventArgs> OnConnectEvent;
        public event EventHandler<SocketMessagedEventArgs> OnDisconnectEvent;
        public event EventHandler<SocketMessagedEventArgs> OnReconnectEvent;
        public event EventHandler<SocketReceivedEventArgs> OnReceivedEvent;
        public event EventHandler<ErrorMessagedEventArgs> OnMessagedEvent;

        public bool Connected => connected;

        public bool IsReconnection
        {
            get => isReconnection;
            set => isReconnection = value;
        }

        /// <summary>
        /// 在后台开始连接；已在连接中时不做任何事。
        /// </summary>
        public void Connect()
        {
            lock (sync)
            {
                if (session != null) return;
                session = new CancellationTokenSource();
                CancellationToken token = session.Token;
                new Thread(() => Run(token)) { IsBackground = true, Name = "SimpleClient " + host + ":" + port }.Start();
            }
        }

        /// <summary>
        /// 断开连接并停止重连。
        /// </summary>
        public void Disconnect()
        {
            Socket current;
            lock (sync)
            {
                session?.Cancel();
                session = null;
                current = socket;
                socket = null;
            }
            if (current != null) Close(current);
            connected = false;
        }

        private void Run(CancellationToken token)
        {
            int attempt = 0;
            bool reported = false;
            while (!token.IsCancellationRequested)
            {
                if (attempt > 0)
                {
                    if (token.WaitHandle.WaitOne(RetryDelay)) break;
                    Events.Raise(OnReconnectEvent, this, new SocketMessagedEventArgs(null, "Reconnecting to " + host + ":" + port + " (" + attempt + ")"));
                }
                attempt++;

                Socket s = null;
                try
                {
                    IPAddress address = Resolve();
                    s = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    lock (sync)
                    {
                        if (token.IsCancellationRequested)
                        {
                            s.Close();
                            break;
                        }
                        socket = s;
                    }
                    s.Connect(new IPEndPoint(address, port));
                }
                catch (Exception e)
                {
                    Release(s);
                    if (token.IsCancellationRequested) break;
                    // 连续失败只报告第一次，之后只有重连事件
                    if (!reported) Events.Raise(OnMessagedEvent, this, new ErrorMessagedEventArgs(e, "Unable to connect to " + host + ":" + port + ": " + e.Message));
                    reported = true;
                    if (!isReconnection) break;
                    continue;
                }

                connected = true;
                attempt = 1;
                reported = false;
                Events.Raise(OnConnectEvent, this, new SocketMessagedEventArgs(s, "Connected to " + host + ":" + port));
                byte[] buffer = new byte[8192];
                while (true)
                {
                    int count;
                    try
                    {
                        count = s.Receive(buffer);
                    }
                    catch (Exception e)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            Events.Raise(OnMessagedEvent, this, new ErrorMessagedEventArgs(e, "Connection to " + host + ":" + port + " lost: " + e.Message));
                            reported = true;
                        }
                        break;
                    }
                    if (count <= 0) break;
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    Events.Raise(OnReceivedEvent, this, new SocketReceivedEventArgs(s, data));
                }
                connected = false;
                Events.Raise(OnDisconnectEvent, this, new SocketMessagedEventArgs(s, "Disconnected from " + host + ":" + port));
                Release(s);
                if (!isReconnection) break;
            }
            connected = false;
            lock (sync)
            {
                // 没有重连时结束本次会话，之后可以再次 Connect
                if (session != null && session.Token == token) session = null;
            }
        }

        private IPAddress Resolve()
        {
            if (IPAddress.TryParse(host, out IPAddress address)) return address;
            IPAddress[] addresses = Dns.GetHostAddresses(host);
            address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            return address ?? throw new SocketException((int)SocketError.HostNotFound);
        }

        private void Release(Socket s)
        {
            if (s == null) return;
            lock (sync)
            {
                if (socket == s) socket = null;
            }
            Close(s);
        }

        private static void Close(Socket s)
        {
            try { s.Shutdown(SocketShutdown.Both); } catch { }
            s.Close();
        }
    }
}
