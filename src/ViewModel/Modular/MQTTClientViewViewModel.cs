using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using MQTTnet.Server;
using NetumModule;
using QRCoder;
using ScanToolkit.Common.Enums;
using ScanToolkit.Data;
using ScanToolkit.Models;
using ScanToolkit.Properties.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Media;
using System.Windows.Threading;

namespace ScanToolkit.ViewModel.Modular
{
    public class MQTTClientViewViewModel : ViewModelBase
    {
        private readonly DispatcherTimer dispatcherTimer;
        private string topic = string.Empty;
        private Stopwatch stopwatch = new Stopwatch();
        private bool settingIsOpen;
        private ObservableCollection<string> hostAddress;
        private ObservableCollection<string> wiFiNames;
        private bool enabled;
        private bool connected;
        private ImageSource settingImage;
        private MqttServer mqttServer;
        private IMqttClient mqttClient;
        private readonly List<ReceiveData> datas = new List<ReceiveData>();

        #region OutProperty

        public bool SettingIsOpen
        {
            get { return settingIsOpen; }
            set
            {
                settingIsOpen = value;
                RaisePropertyChanged(() => SettingIsOpen);
            }
        }

        public ObservableCollection<string> HostAddress
        {
            get { return hostAddress; }
            set
            {
                hostAddress = value;
                RaisePropertyChanged(() => HostAddress);
            }
        }

        public string WiFiName
        {
            get { return App.Settings.WiFiName; }
            set
            {
                App.Settings.WiFiName = value;
                RaisePropertyChanged(() => WiFiName);
                CreateConfigureQRCode();
            }
        }

        public string WiFiPassword
        {
            get { return App.Settings.WiFiPassword; }
            set
            {
                App.Settings.WiFiPassword = value;
                RaisePropertyChanged(() => WiFiPassword);
                CreateConfigureQRCode();
            }
        }

        public bool EnableMQTTBroker
        {
            get { return App.Settings.EnableMQTTBroker; }
            set
            {
                App.Settings.EnableMQTTBroker = value;
                RaisePropertyChanged(() => EnableMQTTBroker);
            }
        }

        public string BrokerHostAddress
        {
            get { return App.Settings.BrokerHostAddress; }
            set
            {
                App.Settings.BrokerHostAddress = value;
                RaisePropertyChanged(() => BrokerHostAddress);
                CreateConfigureQRCode();
            }
        }

        public int BrokerHostPort
        {
            get { return App.Settings.BrokerHostPort; }
            set
            {
                App.Settings.BrokerHostPort = value;
                RaisePropertyChanged(() => BrokerHostPort);
                CreateConfigureQRCode();
            }
        }

        public string BrokerUserName
        {
            get { return App.Settings.BrokerUserName; }
            set
            {
                App.Settings.BrokerUserName = value;
                RaisePropertyChanged(() => BrokerUserName);
                CreateConfigureQRCode();
            }
        }

        public string BrokerPassword
        {
            get { return App.Settings.BrokerPassword; }
            set
            {
                App.Settings.BrokerPassword = value;
                RaisePropertyChanged(() => BrokerPassword);
                CreateConfigureQRCode();
            }
        }

        public string PublishTopic
        {
            get { return App.Settings.PublishTopic; }
            set
            {
                App.Settings.PublishTopic = value;
                RaisePropertyChanged(() => PublishTopic);
                CreateConfigureQRCode();
            }
        }

        public bool AutoCopy
        {
            get { return App.Settings.AutoCopy; }
            set
            {
                App.Settings.AutoCopy = value;
                RaisePropertyChanged(() => AutoCopy);
            }
        }

        public bool AutoOpen
        {
            get { return App.Settings.AutoOpen; }
            set
            {
                App.Settings.AutoOpen = value;
                RaisePropertyChanged(() => AutoOpen);
            }
        }

        public bool AutoMail
        {
            get { return App.Settings.AutoMail; }
            set
            {
                App.Settings.AutoMail = value;
                RaisePropertyChanged(() => AutoMail);
            }
        }

        public bool Keyboard
        {
            get { return App.Settings.Keyboard; }
            set
            {
                App.Settings.Keyboard = value;
                RaisePropertyChanged(() => Keyboard);
            }
        }

        public bool AddDateTime
        {
            get { return App.Settings.AddDateTime; }
            set
            {
                App.Settings.AddDateTime = value;
                RaisePropertyChanged(() => AddDateTime);
            }
        }

        public ObservableCollection<string> WiFiNames
        {
            get { return wiFiNames; }
            set
            {
                wiFiNames = value;
                RaisePropertyChanged(() => WiFiNames);
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                RaisePropertyChanged(() => Enabled);
            }
        }

        public bool Connected
        {
            get { return connected; }
            set
            {
                connected = value;
                RaisePropertyChanged(() => Connected);
            }
        }

        private ObservableCollection<MessageData> messages = new ObservableCollection<MessageData>();
        public ObservableCollection<MessageData> Messages
        {
            get { return messages; }
            set
            {
                messages = value;
                RaisePropertyChanged(() => Messages);
            }
        }

        public ImageSource SettingImage
        {
            get { return settingImage; }
            set
            {
                settingImage = value;
                RaisePropertyChanged(() => SettingImage);
            }
        }
        #endregion

        public RelayCommand<object> WiFiChangedCommand => new RelayCommand<object>(WiFiChangedMethod);
        private void WiFiChangedMethod(object value)
        {
            if (value is System.Windows.Controls.SelectionChangedEventArgs selectionChangedEvent)
            {
                if (selectionChangedEvent.AddedItems.Count > 0)
                {
                    WiFiPassword = NetshCommand.GetPasswordBySSId(selectionChangedEvent.AddedItems[0].ToString());
                }
            }
        }

        #region SettingCommand
        public RelayCommand OpenSettingCommand =>
              new RelayCommand(OpenSettingMethod, CanOpenConnectMethod);
        private void OpenSettingMethod()
        {
            SettingIsOpen = true;
        }
        #endregion

        private void CreateConfigureQRCode()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("AT+URL=2,{0},{1},{2},{3}",
                BrokerHostAddress,
                BrokerUserName,
                BrokerPassword,
                PublishTopic);
            builder.Append(";");
            if (WiFiPassword == "")
            {
                builder.AppendFormat("AT+RAP={0}",
                    WiFiName);
            }
            else
            {
                builder.AppendFormat("AT+RAP={0},{1}",
                    WiFiName,
                    WiFiPassword);
            }
            SettingImage = XamlQRCodeHelper.GetQRCode(builder.ToString(), 5, "#000000", "#FFFFFF", QRCodeGenerator.ECCLevel.L);
        }

        public MQTTClientViewViewModel()
        {
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.IsEnabled = true;
            HostAddress = new ObservableCollection<string>();
            foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (address.AddressFamily.ToString() == AddressFamily.InterNetwork.ToString())
                {
                    HostAddress.Add(address.ToString());
                }
            }
            string[] wiFiNames = NetshCommand.WlanShowProfile();
            WiFiNames = new ObservableCollection<string>(wiFiNames);

            CreateConfigureQRCode();
        }

        #region OpenConnectCommand
        public RelayCommand OpenConnectCommand =>
              new RelayCommand(OpenConnectMethod, CanOpenConnectMethod);
        private async void OpenConnectMethod()
        {
            MqttFactory mqttFactory = new MqttFactory();

            if (EnableMQTTBroker && HostAddress.Contains(BrokerHostAddress))
            {
                MqttServerOptions mqttServerOptions = mqttFactory.CreateServerOptionsBuilder()
               .WithDefaultEndpoint()
               .WithDefaultEndpointPort(BrokerHostPort)
               .Build();
                mqttServer = mqttFactory.CreateMqttServer(mqttServerOptions);
                mqttServer.ValidatingConnectionAsync += MqttServer_ValidatingConnectionAsync;
                try
                {
                    await mqttServer.StartAsync();
                }
                catch (Exception e)
                {
                    Growl.Error(e.Message);
                    await mqttServer.StopAsync();
                    mqttServer = null;
                }
            }

            mqttClient = mqttFactory.CreateMqttClient();
            var mqttClientOptions = new MqttClientOptionsBuilder()
                .WithTcpServer(BrokerHostAddress, BrokerHostPort)
                .WithCredentials(BrokerUserName, BrokerPassword)
                .Build();

            mqttClient.ApplicationMessageReceivedAsync += MqttClient_ApplicationMessageReceivedAsync;
            mqttClient.ConnectedAsync += MqttClient_ConnectedAsync;
            mqttClient.DisconnectedAsync += MqttClient_DisconnectedAsync;

            try
            {
                await mqttClient.ConnectAsync(mqttClientOptions);
                var subscribeOptions = mqttFactory.CreateSubscribeOptionsBuilder().WithTopicFilter(topic =>
                {
                    topic.WithTopic(PublishTopic);
                }).Build();
                await mqttClient.SubscribeAsync(subscribeOptions);
            }
            catch (Exception e)
            {
                Growl.Error(e.Message);
                mqttClient.Dispose();
                if (mqttServer != null)
                {
                    await mqttServer.StopAsync();
                    mqttServer = null;
                }
                return;
            }

            SettingIsOpen = false;

            Enabled = true;
        }

        private Task MqttClient_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            NetumModule.DebugHelper.WriteLine("Subscriber Disconnected");
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                Messages.Add(new MessageData(LangProvider.Instance.MQTTClientDisconnected, MessageType.Info));
            });
            Connected = false;
            return Task.CompletedTask;
        }

        private Task MqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
        {
            NetumModule.DebugHelper.WriteLine("Subscriber Connected");
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                Messages.Add(new MessageData(LangProvider.Instance.MQTTClientConnected, MessageType.Info));
            });
            Connected = true;
            return Task.CompletedTask;
        }

        private Task MqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            NetumModule.DebugHelper.WriteLine($"Topic: {arg.ApplicationMessage.Topic} | Payload: {arg.ApplicationMessage.ConvertPayloadToString()} | QoS: {arg.ApplicationMessage.QualityOfServiceLevel}");
            if (arg != null)
            {
                lock (datas) datas.Add(new ReceiveData(arg.ApplicationMessage.Topic, arg.ApplicationMessage.QualityOfServiceLevel.ToString(), arg.ApplicationMessage.PayloadSegment.Array));
            }
            return Task.CompletedTask;
        }

        private byte[] ConvertByte(string cmd, params object[] args)
        {
            byte[] data = Encoding.UTF8.GetBytes(string.Format(cmd, args));
            return ToPackage(data);
        }

        private byte[] ToPackage(byte[] data)
        {
            List<byte> datas = new List<byte>();
            datas.Clear();
            datas.Add((byte)(data.Length + 4));
            datas.Add(0x0a);
            datas.AddRange(data);
            var sum = CheckSum(datas.ToArray());
            datas.Clear();
            datas.Add(0x02);
            datas.Add((byte)(data.Length + 4));
            datas.Add(0x0a);
            datas.AddRange(data);
            datas.AddRange(sum);
            datas.Add(0x03);
            return datas.ToArray();
        }

        private byte[] CheckSum(byte[] data)
        {
            int SUM = 0;
            for (int i = 0; i < data.Length; i++)
            {
                SUM += data[i] * (data.Length - i);
            }
            SUM = 65536 - SUM;
            return new byte[] { Convert.ToByte((SUM >> 8) & 0xff), Convert.ToByte(SUM & 0xff) };
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (datas.Count > 0)
            {
                ReceiveData data;
                lock (datas)
                {
                    data = datas[0];
                    datas.RemoveAt(0);
                }
                var content = Encoding.Default.GetString(data.Data, 0, data.Data.Length);
                Messages.Add(new MessageData(content, MessageType.Receive, data.Host + "-" + data.Port));

                if(Messages.Count > 1000)
                {
                    Messages.RemoveAt(0);
                }

                if (AutoCopy)
                {
                    ClipboardHelpers.CopyText(content);
                    NotifyIcon.ShowBalloonTip("ScanToolkit", content, HandyControl.Data.NotifyIconInfoType.None, MessageToken.NotifyContent);
                }

                if (AutoOpen && URLHelpers.IsValidURL(content, true))
                {
                    URLHelpers.OpenURL(content);
                }

                if (AutoMail)
                {
                    MailToHelper.OpenSendProgram(content);
                }

                if (Keyboard)
                {
                    List<byte> bytes = new List<byte>();
                    foreach (var item in data.Data)
                    {
                        if (item == 13) //換行符號
                        {
                            if (AddDateTime)
                            {
                                InputHelpers.SendKeyPressText($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}-");
                            }

                            string newText = Encoding.Default.GetString(bytes.ToArray());
                            if (RegexHelper.hasChinese(newText))
                            {
                                System.Windows.Forms.SendKeys.SendWait(SimpleClientViewModel.EscapeSendKeysText(newText));
                            }
                            else
                            {
                                InputHelpers.SendKeyPressChars(bytes.ToArray());
                            }
                            InputHelpers.SendKeyPress(VirtualKeyCode.RETURN);
                            bytes.Clear();
                        }
                        else if (item != 10 || bytes.Count > 0) // 回车后的换行符（CR LF）不单独输入
                        {
                            bytes.Add(item);
                        }
                    }

                    if (bytes.Count > 0)
                    {
                        if (AddDateTime)
                        {
                            InputHelpers.SendKeyPressText($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}-");
                        }

                        string newText = Encoding.Default.GetString(bytes.ToArray());
                        if (RegexHelper.hasChinese(newText))
                        {
                            System.Windows.Forms.SendKeys.SendWait(SimpleClientViewModel.EscapeSendKeysText(newText));
                        }
                        else
                        {
                            InputHelpers.SendKeyPressChars(bytes.ToArray());
                        }
                        InputHelpers.SendKeyPress(VirtualKeyCode.RETURN);
                    }
                }
            }

            if (topic != string.Empty)
            {
                if (stopwatch.IsRunning)
                {
                    if (stopwatch.ElapsedMilliseconds >= 5000)
                    {
                        stopwatch.Restart();
                        var msg = new MqttApplicationMessageBuilder()
                               .WithTopic(topic)
                               .WithPayload(ConvertByte("AT+RSSI"))
                               .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                               .WithRetainFlag(false)
                               .Build();
                        mqttClient.PublishAsync(msg);
                    }
                }
                else
                {
                    stopwatch.Start();
                }
            }
        }

        private Task MqttServer_ValidatingConnectionAsync(ValidatingConnectionEventArgs arg)
        {
            string expectedUserName = BrokerUserName ?? string.Empty;
            string expectedPassword = BrokerPassword ?? string.Empty;
            if (!string.Equals(arg.UserName ?? string.Empty, expectedUserName, StringComparison.Ordinal) ||
                !string.Equals(arg.Password ?? string.Empty, expectedPassword, StringComparison.Ordinal))
            {
                arg.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            }
            return Task.CompletedTask;
        }

        private bool CanOpenConnectMethod()
        {
            return !Enabled;
        }
        #endregion

        #region CloseConnectCommand
        public RelayCommand CloseConnectCommand =>
              new RelayCommand(CloseConnectMethod, CanCloseConnectMethod);
        private async void CloseConnectMethod()
        {
            if (mqttServer != null)
            {
                await mqttServer.StopAsync();
                mqttServer = null;
            }
            await mqttClient.DisconnectAsync();
            mqttClient.ApplicationMessageReceivedAsync -= MqttClient_ApplicationMessageReceivedAsync;
            mqttClient.ConnectedAsync -= MqttClient_ConnectedAsync;
            mqttClient.DisconnectedAsync -= MqttClient_DisconnectedAsync;
            mqttClient.Dispose();
            Enabled = false;
        }

        private bool CanCloseConnectMethod()
        {
            return Enabled;
        }
        #endregion
    }
}
