/*
 * Holds received bytes together with their host and port; the port is kept as a string.
 */
namespace ScanToolkit.Models
{
    public class ReceiveData
    {
        public ReceiveData(string host, string port, byte[] data)
        {
            Host = host;
            Port = port;
            Data = data;
        }

        public string Host { get; set; }
        public string Port { get; set; }
        public byte[] Data { get; set; }
    }
}
