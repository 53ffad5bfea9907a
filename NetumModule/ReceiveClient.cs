using System;
using System.IO.Ports;

namespace NetumModule
{
    /// <summary>
    /// 串口扫描器：打开 COM&lt;n&gt;，收到的字节通过 OnReceivedEvent（串口线程）报告。
    /// </summary>
    public class ReceiveClient
    {
        private readonly object sync = new object();
        private SerialPort serialPort;

        public event EventHandler<ScannerReceivedEventArgs> OnReceivedEvent;
        public event EventHandler<ErrorMessagedEventArgs> OnMessagedEvent;

        public bool Connected
        {
            get { lock (sync) return serialPort != null && serialPort.IsOpen; }
        }

        /// <summary>
        /// 打开串口（无校验、一位停止位）；打不开时 Connected 为 false 并触发 OnMessagedEvent。
        /// </summary>
        public void OpenConnect(int comPort, int baudRate, int dataBits)
        {
            CloseConnect();
            string name = "COM" + comPort;
            SerialPort port = null;
            try
            {
                port = new SerialPort(name, baudRate, Parity.None, dataBits, StopBits.One);
                port.DataReceived += SerialPort_DataReceived;
                port.Open();
                lock (sync) serialPort = port;
            }
            catch (Exception e)
            {
                port?.Dispose();
                Events.Raise(OnMessagedEvent, this, new ErrorMessagedEventArgs(e, "Unable to open " + name + ": " + e.Message));
            }
        }

        public void CloseConnect()
        {
            SerialPort port;
            lock (sync)
            {
                port = serialPort;
                serialPort = null;
            }
            if (port == null) return;
            port.DataReceived -= SerialPort_DataReceived;
            try
            {
                port.Close();
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Close " + port.PortName);
            }
            port.Dispose();
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = (SerialPort)sender;
            try
            {
                if (!port.IsOpen) return;
                int count = port.BytesToRead;
                if (count <= 0) return;
                byte[] data = new byte[count];
                count = port.Read(data, 0, count);
                if (count < data.Length) Array.Resize(ref data, count);
                Events.Raise(OnReceivedEvent, this, new ScannerReceivedEventArgs(data));
            }
            catch (Exception ex)
            {
                Events.Raise(OnMessagedEvent, this, new ErrorMessagedEventArgs(ex, "Read " + port.PortName + " failed: " + ex.Message));
            }
        }
    }
}
