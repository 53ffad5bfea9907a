using System.ComponentModel;
using System.Globalization;

namespace ScanToolkit.Properties.Languages
{
    /// <summary>
    /// 语言提供者: the texts of Language as bindable properties. Setting Culture switches the
    /// language and raises PropertyChanged for every text, so bound views change at once.
    /// </summary>
    public class LangProvider : INotifyPropertyChanged
    {
        public static LangProvider Instance { get; } = new LangProvider();

        public static CultureInfo Culture
        {
            get => Language.Culture;
            set
            {
                Language.Culture = value;
                foreach (var property in typeof(LangProvider).GetProperties())
                {
                    if (property.PropertyType == typeof(string))
                    {
                        Instance.PropertyChanged?.Invoke(Instance, new PropertyChangedEventArgs(property.Name));
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string About => Language.About;

        public string AddDateTime => Language.AddDateTime;

        public string AutoCopy => Language.AutoCopy;

        public string AutoSendMail => Language.AutoSendMail;

        public string AutoStartServices => Language.AutoStartServices;

        public string BrokerHostAddress => Language.BrokerHostAddress;

        public string BrokerHostPort => Language.BrokerHostPort;

        public string BrokerPassword => Language.BrokerPassword;

        public string BrokerUserName => Language.BrokerUserName;

        public string ConfigureQRCode => Language.ConfigureQRCode;

        public string DeviceWiFiName => Language.DeviceWiFiName;

        public string DeviceWiFiPassword => Language.DeviceWiFiPassword;

        public string EnableMQTTBroker => Language.EnableMQTTBroker;

        public string Exit => Language.Exit;

        public string MQTTClientConnected => Language.MQTTClientConnected;

        public string MQTTClientDisconnected => Language.MQTTClientDisconnected;

        public string OpenWebsite => Language.OpenWebsite;

        public string PublishTopic => Language.PublishTopic;

        public string ReceiveBaudRate => Language.ReceiveBaudRate;

        public string ReceiveClientCloseSuccess => Language.ReceiveClientCloseSuccess;

        public string ReceiveClientOpenFailed => Language.ReceiveClientOpenFailed;

        public string ReceiveClientOpenSuccess => Language.ReceiveClientOpenSuccess;

        public string ReceiveClientViewTitle => Language.ReceiveClientViewTitle;

        public string ReceivePort => Language.ReceivePort;

        public string Settings => Language.Settings;

        public string SimpleClientActive => Language.SimpleClientActive;

        public string SimpleClientConnect => Language.SimpleClientConnect;

        public string SimpleClientDeActive => Language.SimpleClientDeActive;

        public string SimpleClientDisconnect => Language.SimpleClientDisconnect;

        public string SimpleClientIpAddr => Language.SimpleClientIpAddr;

        public string SimpleClientIpPort => Language.SimpleClientIpPort;

        public string SimpleClientViewTips => Language.SimpleClientViewTips;

        public string SimpleClientViewTitle => Language.SimpleClientViewTitle;

        public string SimpleServerActive => Language.SimpleServerActive;

        public string SimpleServerConnect => Language.SimpleServerConnect;

        public string SimpleServerDeActive => Language.SimpleServerDeActive;

        public string SimpleServerDisconnect => Language.SimpleServerDisconnect;

        public string SimpleServerIpAddr => Language.SimpleServerIpAddr;

        public string SimpleServerIpPort => Language.SimpleServerIpPort;

        public string SimpleServerViewTips => Language.SimpleServerViewTips;

        public string SimpleServerViewTitle => Language.SimpleServerViewTitle;

        public string SimulateKeyboard => Language.SimulateKeyboard;

        public string Start => Language.Start;

        public string Stop => Language.Stop;

        public string SwitchCat1Client => Language.SwitchCat1Client;

        public string SwitchMQTTClient => Language.SwitchMQTTClient;

        public string SwitchReceive => Language.SwitchReceive;

        public string SwitchTCPClient => Language.SwitchTCPClient;

        public string SwitchTCPMultiple => Language.SwitchTCPMultiple;

        public string SwitchTCPServer => Language.SwitchTCPServer;

        public string SwitchTCPWireless => Language.SwitchTCPWireless;

        public string Update => Language.Update;

        public string WiFiName => Language.WiFiName;

        public string WiFiPassword => Language.WiFiPassword;
    }
}
