using System;
using System.Net.Sockets;

namespace NetumModule
{
    /// <summary>
    /// 连接类事件：监听、连接、断开、重连。
    /// </summary>
    public class SocketMessagedEventArgs : EventArgs
    {
        public SocketMessagedEventArgs(Socket socket, string message)
        {
            Socket = socket;
            Message = message;
        }

        public Socket Socket { get; }

        public string Message { get; }
    }

    /// <summary>
    /// 收到数据：Data 正是一次读取到的字节。
    /// </summary>
    public class SocketReceivedEventArgs : EventArgs
    {
        public SocketReceivedEventArgs(Socket socket, byte[] data)
        {
            Socket = socket;
            Data = data;
        }

        public Socket Socket { get; }

        public byte[] Data { get; }
    }

    /// <summary>
    /// 错误。
    /// </summary>
    public class ErrorMessagedEventArgs : EventArgs
    {
        public ErrorMessagedEventArgs(Exception exception, string message)
        {
            Exception = exception;
            Message = message;
        }

        public Exception Exception { get; }

        public string Message { get; }
    }

    /// <summary>
    /// 串口扫描器收到的数据。
    /// </summary>
    public class ScannerReceivedEventArgs : EventArgs
    {
        public ScannerReceivedEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    internal static class Events
    {
        /// <summary>
        /// 触发事件；处理程序抛出的异常只记日志，不让后台线程崩溃。
        /// </summary>
        internal static void Raise<T>(EventHandler<T> handler, object sender, T e)
        {
            try
            {
                handler?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                DebugHelper.WriteException(ex, "Event handler failed");
            }
        }
    }
}
