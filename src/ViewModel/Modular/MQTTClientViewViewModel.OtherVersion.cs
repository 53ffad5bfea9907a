namespace ScanToolkit.ViewModel.Modular
{
    using Common;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using HandyControl.Controls;
    using HandyControl.Tools;
    using HandyControl.Tools.Extension;
    using ScanToolkit.Models;
    using SimpleUpdater;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Net.Mail;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Windows.Resources;
    using MQTTnet;
    using MQTTnet.Client;
    using MQTTnet.Exceptions;
    using MQTTnet.Formatter;
    using MQTTnet.Implementations;
    using MQTTnet.Packets;
    using MQTTnet.Protocol;
    using MQTTnet.Server;
    using static Common.WIA;

    public class MQTTClientViewViewModel : ViewModelBase
    {
        private string lastCode;
        private Stopwatch stopwatch;
        private readonly List<ReceiveData> receives = new List<ReceiveData>();
        private readonly DispatcherTimer checkDataTimer;
        private MqttServer mqttServer;
        private IMqttClient mqttClient;
        private bool settingIsOpen;
        private ObservableCollection<string> hostAddress;
        ObservableCollection<string> displayNames = new ObservableCollection<string>();
        private bool enableMQTTBroker;
        private bool connected;
        private ObservableCollection<MessageData> messages = new ObservableCollection<MessageData>();
        private ImageSource setting;

        public MQTTClientViewViewModel()
        {
        }

        /// <summary>
        /// 因为 Intent.getBytesExtra 返回 null 所以使用 base64 位编码传输
        /// </summary>
        private byte[] Base64(string format, params object[] arg)
        {
            return Encoding.Default.GetBytes(Convert.ToBase64String(string.Format(format, arg).Convert(Encoding.ASCII, Encoding.Default)));
        }

        private byte[] Base64Encode(byte[] param)
        {
            return Convert.ToBase64String(param).ToBytes();
        }

        private byte[] Base64Decode(byte[] param)
        {
            return Convert.FromBase64String(Encoding.ASCII.GetString(param));
        }

        private Task ValidatingConnectionHandler(ValidatingConnectionEventArgs a)
        {
            //先用账号验证
            if (a.UserName != BrokerUserName || a.Password != BrokerPassword)
                a.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;

            else
            {
                //如果设置了某个用户只能订阅主题 可以单独判断
                if (a.UserName == "用户名" && a.ClientId != "123")
                    a.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            }

            return Task.CompletedTask;
        }

        private Task DisconnectedHandler(MqttClientDisconnectedEventArgs a)
        {
            App.Logger.WriteLog(App.Local["MQTTServerDisconnected"]);
            return Task.CompletedTask;
        }

        private Task ConnectedHandler(MqttClientConnectedEventArgs a)
        {
            App.Logger.WriteLog(App.Local["MQTTServerConnected"]);
            return Task.CompletedTask;
        }

        private Task mqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs args)
        {
            App.Logger.WriteLog(string.Format(App.Local["MQTTMsgReceived"], args.ApplicationMessage.ConvertPayloadToString(), args.ClientId));
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (messages.Count > 1000)
                    messages.RemoveAt(0);
                messages.Add(new MessageData(DateTimeOffset.Now, args.ApplicationMessage.ConvertPayloadToString(), args.ClientId));
            });

            if (!PublishTopic.IsNullOrEmpty())
            {
                var code = args.ApplicationMessage.ConvertPayloadToString();
                if (!code.IsNullOrEmpty())
                {
                    if (AutoCopy && AutoMail && AutoOpen)
                    {
                        HandlerCode(code, false);
                    }
                    else
                    {
                        if (AutoCopy)
                        {
                            Application.Current.Dispatcher.Invoke(() => Clipboard.SetDataObject(code));
                            App.Toast.ShowNotification(new ToastNotification(string.Format(App.Local["HasCopied"], code)));
                        }
                        if (AutoMail)
                        {
                            if (Regex.IsMatch(code, Config.RegexEmail))
                            {
                                File.Save(App.MailFiles, code);
                                Process.Start(Regex.Replace(Config.MailTo, Config.RegexMail, (m) => code));
                                App.Toast.ShowNotification(new ToastNotification(App.Local["HasOpenedMailClient"]));
                            }
                        }
                        if (AutoOpen)
                        {
                            if (Regex.IsMatch(code, Config.RegexLink) && TryGetWebLink(code, out var link))
                            {
                                File.Save(App.OpenLinks, code);
                                Process.Start(link.AbsoluteUri);
                                App.Toast.ShowNotification(new ToastNotification(string.Format(App.Local["HasOpenedLink"], code)));
                            }
                        }
                        if (Keyboard)
                        {
                            KeyboardSimulator.SendString(code);
                            App.Toast.ShowNotification(new ToastNotification(string.Format(App.Local["AutoKeyboard"], code)));
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }

        private static bool TryGetWebLink(string code, out Uri link)
        {
            return Uri.TryCreate(code, UriKind.Absolute, out link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps);
        }

        private void CheckDataTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 是否正在设置
        /// </summary>
        public bool SettingIsOpen
        {
            get => settingIsOpen;
            set => Set(nameof(SettingIsOpen), ref settingIsOpen, value);
        }

        /// <summary>
        /// 本地IP地址列表
        /// </summary>
        public ObservableCollection<string> HostAddress
        {
            get => hostAddress;
            set => Set(nameof(HostAddress), ref hostAddress, value);
        }

        /// <summary>
        /// WLAN网络
        /// </summary>
        public string WiFiName
        {
            get => Config.Get("Settings", "WiFiName");
            set => Config.Write(value, "Settings", "WiFiName");
        }

        /// <summary>
        /// WiFi密码
        /// </summary>
        public string WiFiPassword
        {
            get => Config.Ini["Settings"]["WiFiPassword"];
            set
            {
                Config.Ini["Settings"]["WiFiPassword"] = value;
                RaisePropertyChanged(nameof(WiFiPassword));
            }
        }

        /// <summary>
        /// 是否启用MQTT代理服务
        /// </summary>
        public bool EnableMQTTBroker
        {
            get => enableMQTTBroker;
            set => Set(nameof(EnableMQTTBroker), ref enableMQTTBroker, value);
        }

        /// <summary>
        /// IP地址
        /// </summary>
        public string BrokerHostAddress
        {
            get => Config.Ini["Broker"]["BrokerHostAddress"];
            set
            {
                Config.Ini["Broker"]["BrokerHostAddress"] = value;
                RaisePropertyChanged(nameof(BrokerHostAddress));
            }
        }

        /// <summary>
        /// 端口
        /// </summary>
        public int BrokerHostPort
        {
            get => Config.Ini["Broker"]["BrokerHostPort"].ToInt32();
            set
            {
                Config.Ini["Broker"]["BrokerHostPort"] = value;
                RaisePropertyChanged(nameof(BrokerHostPort));
            }
        }

        /// <summary>
        /// 用户
        /// </summary>
        public string BrokerUserName
        {
            get => Config.Ini["Broker"]["BrokerUserName"];
            set
            {
                Config.Ini["Broker"]["BrokerUserName"] = value;
                RaisePropertyChanged(nameof(BrokerUserName));
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string BrokerPassword
        {
            get => Config.Ini["Broker"]["BrokerPassword"];
            set
            {
                Config.Ini["Broker"]["BrokerPassword"] = value;
                RaisePropertyChanged(nameof(BrokerPassword));
            }
        }

        /// <summary>
        /// 发布主题
        /// </summary>
        public string PublishTopic
        {
            get => Config.Ini["Broker"]["PublishTopic"];
            set
            {
                Config.Ini["Broker"]["PublishTopic"] = value;
                RaisePropertyChanged(nameof(PublishTopic));
            }
        }

        /// <summary>
        /// 自动复制
        /// </summary>
        public bool AutoCopy
        {
            get => Config.Ini["Broker"]["AutoCopy"].ToBoolean();
            set
            {
                Config.Ini["Broker"]["AutoCopy"] = value;
                RaisePropertyChanged(nameof(AutoCopy));
            }
        }

        /// <summary>
        /// 自动打开
        /// </summary>
        public bool AutoOpen
        {
            get => Config.Ini["Broker"]["AutoOpen"].ToBoolean();
            set
            {
                Config.Ini["Broker"]["AutoOpen"] = value;
                RaisePropertyChanged(nameof(AutoOpen));
            }
        }

        /// <summary>
        /// 自动发送邮件
        /// </summary>
        public bool AutoMail
        {
            get => Config.Ini["Broker"]["AutoMail"].ToBoolean();
            set
            {
                Config.Ini["Broker"]["AutoMail"] = value;
                RaisePropertyChanged(nameof(AutoMail));
            }
        }

        /// <summary>
        /// 自动模拟键盘
        /// </summary>
        public bool Keyboard
        {
            get => Config.Ini["Broker"]["Keyboard"].ToBoolean();
            set
            {
                Config.Ini["Broker"]["Keyboard"] = value;
                RaisePropertyChanged(nameof(Keyboard));
            }
        }

        /// <summary>
        /// 是否在模拟键盘时添加时间
        /// </summary>
        public bool AddDateTime
        {
            get => Config.Read("Broker", "AddDateTime", true);
            set => Config.Write(value, "Broker", "AddDateTime");
        }

        /// <summary>
        /// WIFI列表
        /// </summary>
        public ObservableCollection<string> WiFiNames
        {
            get => displayNames;
            set => Set(nameof(WiFiNames), ref displayNames, value);
        }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool Enabled
        {
            get => Config.Ini["Broker"]["Enabled"].ToBoolean();
            set
            {
                Config.Ini["Broker"]["Enabled"] = value;
                RaisePropertyChanged(nameof(Enabled));
            }
        }

        /// <summary>
        /// 是否连接
        /// </summary>
        public bool Connected
        {
            get => connected;
            set => Set(nameof(Connected), ref connected, value);
        }

        /// <summary>
        /// 消息列表
        /// </summary>
        public ObservableCollection<MessageData> Messages
        {
            get => messages;
            set => Set(nameof(Messages), ref messages, value);
        }

        /// <summary>
        /// 设置图片
        /// </summary>
        public ImageSource SettingImage
        {
            get => setting;
            set => Set(nameof(SettingImage), ref setting, value);
        }

        /// <summary>
        /// WiFi名称改变
        /// </summary>
        public RelayCommand<object> WiFiChangedCommand => new RelayCommand<object>((item) =>
        {
            WiFiName = item as string;
        });

        /// <summary>
        /// 打开设置
        /// </summary>
        public RelayCommand OpenSettingCommand => new RelayCommand(() =>
        {
            SettingIsOpen = true;
        });

        /// <summary>
        /// 打开连接
        /// </summary>
        public RelayCommand OpenConnectCommand => new RelayCommand(async () =>
        {
            HostAddress = new ObservableCollection<string>(Config.Get<string[]>("Broker", "BrokerHostAddress"));
            WiFiNames = new ObservableCollection<string>(Config.Get<string[]>("Settings", "WiFiName"));
            SettingIsOpen = true;
            if (EnableMQTTBroker)
            {
                if (BrokerHostAddress.IsNullOrWhiteSpace())
                {
                    return;
                }
                var factory = new MqttFactory();
                var options = factory.CreateServerOptionsBuilder()
                    .WithConnectionBacklog(2000).WithDefaultEndpoint().WithDefaultEndpointPort(BrokerHostPort).Build();
                mqttServer?.Dispose();
                mqttServer = factory.CreateMqttServer(options);
                mqttServer.ValidatingConnectionAsync += ValidatingConnectionHandler;
                try
                {
                    await mqttServer.StartAsync();
                    App.Logger.WriteLog(App.Local["MQTTServerStarted"]);
                }
                catch (Exception e) when (e is SocketException || e is MqttCommunicationException)
                {
                    App.Logger.WriteLog(e.GetAllMessage());
                    App.Toast.ShowNotification(new ToastNotification(App.Local["MQTTServerStartFailed"]));
                    return;
                }

                mqttClient?.Dispose();
                mqttClient = factory.CreateMqttClient();
                mqttClient.DisconnectedAsync += DisconnectedHandler;
                mqttClient.ConnectedAsync += ConnectedHandler;
                mqttClient.ApplicationMessageReceivedAsync += mqttClient_ApplicationMessageReceivedAsync;
                try
                {
                    MqttClientConnectResult connectResult = await mqttClient.ConnectAsync(new MqttClientOptionsBuilder().WithClientId(Guid.NewGuid().ToString()).WithTcpServer(BrokerHostAddress, BrokerHostPort).Build());
                    MqttClientSubscribeResult subscribeResult = await mqttClient.SubscribeAsync(factory.CreateSubscribeOptionsBuilder().WithTopicFilter(f => f.WithTopic(PublishTopic).WithAtLeastOnceQoS()).Build());
                }
                catch (Exception e)
                {
                    App.Logger.WriteLog(e.GetAllMessage());
                    App.Toast.ShowNotification(new ToastNotification(e.Message));
                }
            }
        }, OkConnect);

        /// <summary>
        /// 是否可以连接
        /// </summary>
        private bool OkConnect()
        {
            if (EnableMQTTBroker)
            {
                return !BrokerHostAddress.IsNullOrWhiteSpace() && !PublishTopic.IsNullOrWhiteSpace();
            }
            return true;
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public RelayCommand CloseConnectCommand => new RelayCommand(async () =>
        {
            if (mqttClient != null)
            {
                await mqttClient.DisconnectAsync();
                mqttClient.Dispose();
                mqttClient = null;
            }
            if (mqttServer != null)
            {
                await mqttServer.StopAsync();
                mqttServer.Dispose();
                mqttServer = null;
                App.Logger.WriteLog(App.Local["MQTTServerStopped"]);
            }
        });
    }
}
