/*
 * Adds SafeClose, which shuts down and closes a socket while swallowing every error; a null socket
 * is a no-op.
 */
using System.Net.Sockets;

namespace ScanToolkit
{
    internal static class Extensions
    {
        public static void SafeClose(this Socket socket)
        {
            try
            {
                // Shutdown runs only on a connected socket and sits in its own try, so Close still
                // runs if Shutdown throws.
                if (socket?.Connected == true)
                {
                    socket?.Shutdown(SocketShutdown.Both);
                }
            }
            catch { }

            try
            {
                socket?.Close();
            }
            catch { }
        }
    }
}
