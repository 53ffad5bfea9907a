using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace NetumModule
{
    /// <summary>
    /// 调试日志：每行加时间戳，写到 Debug 输出；Init 之后也写到日志文件。
    /// </summary>
    public static class DebugHelper
    {
        public static Logger Logger { get; } = new Logger();

        /// <summary>
        /// 设置日志文件，之后的每一行都追加到该文件。
        /// </summary>
        public static void Init(string logFilePath)
        {
            Logger.FilePath = logFilePath;
        }

        public static void WriteLine(string message)
        {
            Logger.Write(message);
        }

        public static void WriteLine(string format, params object[] args)
        {
            Logger.Write(string.Format(format, args));
        }

        public static void WriteException(Exception e, string message)
        {
            Logger.Write(message + ":" + Environment.NewLine + e);
        }

        public static void WriteException(Exception e)
        {
            WriteException(e, "Exception");
        }

        public static void WriteException(string exception, string message)
        {
            Logger.Write(message + ":" + Environment.NewLine + exception);
        }
    }

    /// <summary>
    /// 日志写入器。AsyncWrite 为 true 时由后台线程写文件；设为 false 时立即写，并先写完队列。
    /// </summary>
    public sealed class Logger
    {
        private readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private readonly object fileLock = new object();
        private Thread writer;
        private volatile bool asyncWrite = true;

        internal Logger() { }

        internal volatile string FilePath;

        public bool AsyncWrite
        {
            get => asyncWrite;
            set
            {
                asyncWrite = value;
                if (!value) Flush();
            }
        }

        internal void Write(string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} - {1}", DateTime.Now, message);
            Debug.WriteLine(line);
            if (FilePath == null) return;

            queue.Enqueue(line);
            if (!asyncWrite)
            {
                Flush();
                return;
            }
            lock (fileLock)
            {
                if (writer == null)
                {
                    writer = new Thread(() => { while (true) { signal.WaitOne(); Flush(); } }) { IsBackground = true, Name = "Logger" };
                    writer.Start();
                }
            }
            signal.Set();
        }

        private void Flush()
        {
            lock (fileLock)
            {
                string path = FilePath;
                if (path == null || queue.IsEmpty) return;
                StringBuilder sb = new StringBuilder();
                while (queue.TryDequeue(out string line)) sb.AppendLine(line);
                try
                {
                    string folder = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                    File.AppendAllText(path, sb.ToString(), Encoding.UTF8);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("Log file write failed: " + e.Message);
                }
            }
        }
    }
}
