/*
 * Shared string constants used as message tokens. Some field names differ from their values, for
 * example NotifyContent holds "NotifyIcon".
 */
namespace ScanToolkit.Data
{
    public class MessageToken
    {
        public static readonly string MainWindow = "MainWindow";
        public static readonly string NotifyContent = "NotifyIcon";
        public static readonly string SwitchWorking = "ChangeWorking";
        public static readonly string SupportedLanguageChanged = "SupportedLanguageChanged";
    }
}
