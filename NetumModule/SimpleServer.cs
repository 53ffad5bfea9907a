using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetumModule
{
    /// <summary>
    /// TCP 服务器：在所有网卡的指定端口监听，每个客户端一个接收线程。事件在后台线程上触发。
    /// </summary>
    public class SimpleServer
    {
        private readonly int port;
        private readonly List<Socket> clients = new List<Socket>();
        private TcpListener listener;

        public SimpleServer(int port)
        {
            this.port = port;
        }

        public event EventHandler<SocketMessagedEventArgs> OnListenEvent;
        public event EventHandler<SocketMessagedEventArgs> OnConnectEvent;
        public event EventHandler<SocketMessagedEventArgs> OnDisconnectEvent;
        public event EventHandler<SocketReceivedEventArgs> OnReceivedEvent;
        public event EventHandler<ErrorMessagedEventArgs> OnMessagedEvent;

        public bool Listening
        {
            get { lock (clients) return listener != null; }
        }

        public int ActiveConnections
        {
            get { lock (clients) return clients.Count; }
        }

        public int IndexOf(Socket socket)
        {
            lock (clients) return clients.IndexOf(socket);
        }

        /// <summary>
        /// 开始监听；端口无法使用时触发 OnMessagedEvent，Listening 保持 false。
        /// </summary>
        public void Active()
        {
            TcpListener tcpListener = new TcpListener(IPAddress.Any, port);
            if (Listening) return;
            try
            {
                tcpListener.Start();
            }
            catch (Exception e)
            {
                Events.Raise(OnMessagedEvent, this, new ErrorMessagedEventArgs(e, "Unable to listen on port " + port + ": " + e.Message));
                return;
            }
            lock (clients) listener = tcpListener;
            new Thread(() => AcceptLoop(tcpListener)) { IsBackground = true, Name = "SimpleServer " + port }.Start();
        }

        /// <summary>
        /// 停止监听并关闭所有客户端。
        /// </summary>
        public void DeActive()
        {
            Socket[] all;
            lock (clients)
            {
                listener?.Stop();
                listener = null;
                all = clients.ToArray();
                clients.Clear();
            }
            foreach (Socket socket in all) Close(socket);
        }

        private void AcceptLoop(TcpListener tcpListener)
        {
            Events.Raise(OnListenEvent, this, new SocketMessagedEventArgs(tcpListener.Server, "Listening on port " + port));
            while (true)
            {
                Socket socket;
                try
                {
                    socket = tcpListener.AcceptSocket();
                }
                catch (Exception e)
                {
                    lock (clients) if (listener != tcpListener) return;
                    Events.Raise(OnMessagedEvent, this, new ErrorMessagedEventArgs(e, "Accept failed: " + e.Message));
                    Thread.Sleep(100);
                    continue;
                }
                lock (clients)
                {
                    if (listener != tcpListener)
                    {
                        Close(socket);
                        return;
                    }
                    clients.Add(socket);
                }
                Events.Raise(OnConnectEvent, this, new SocketMessagedEventArgs(socket, "Client connected"));
                new Thread(() => ReceiveLoop(socket)) { IsBackground = true, Name = "SimpleServer client" }.Start();
            }
        }

        private void ReceiveLoop(Socket socket)
        {
            byte[] buffer = new byte[8192];
            while (true)
            {
                int count;
                try
                {
                    count = socket.Receive(buffer);
                }
                catch (Exception)
                {
                    // 对方重置连接，或 DeActive 关闭了套接字
                    break;
                }
                if (count <= 0) break;
                byte[] data = new byte[count];
                Buffer.BlockCopy(buffer, 0, data, 0, count);
                Events.Raise(OnReceivedEvent, this, new SocketReceivedEventArgs(socket, data));
            }
            bool removed;
            lock (clients) removed = clients.Remove(socket);
            // 只报告仍在列表中的客户端；DeActive 关闭的不再报告
            if (removed) Events.Raise(OnDisconnectEvent, this, new SocketMessagedEventArgs(socket, "Client disconnected"));
            Close(socket);
        }

        private static void Close(Socket socket)
        {
            try { socket.Shutdown(SocketShutdown.Both); } catch { }
            socket.Close();
        }
    }
}
