/*
 * Connects as an MQTT client to the broker whose address, port, credentials and topic are kept in
 * App.Settings, subscribes to that one topic, and turns each received payload into a log line plus
 * optional follow-up actions. The receive callback only queues payloads in a locked list. A 100 ms
 * DispatcherTimer on the UI thread takes one payload per tick and does the display, clipboard,
 * URL, mail and keystroke work. The connect and close commands flip Enabled, which decides which
 * of the two commands can run, while the client's connect and disconnect callbacks set Connected
 * and log status lines.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using HandyControl.Data;
using MQTTnet;
using MQTTnet.Client;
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
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace ScanToolkit.ViewModel.Modular
{
    public class Cat1ClientViewViewModel : ViewModelBase
    {
        /// <summary>
        /// Drains the received-payload queue on the UI thread; it is started in the constructor and
        /// nothing in this class stops it.
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer;

        private MqttServer mqttServer;
        private IMqttClient mqttClient;

        private bool settingIsOpen;
        private ObservableCollection<string> hostAddress;

        private bool enabled;
        private bool connected;

        private ImageSource settingImage;

        /// <summary>
        /// Queue shared by the MQTT callback thread, which appends, and the timer tick, which
        /// removes from index 0, so payloads are handled in arrival order; both sides lock on the
        /// list itself.
        /// </summary>
        private readonly List<ReceiveData> datas = new List<ReceiveData>();

        /// <summary>
        /// Bound log of status and received lines; the timer tick trims its oldest entry once the
        /// count passes 1000.
        /// </summary>
        private ObservableCollection<MessageData> messages = new ObservableCollection<MessageData>();


        #region 自订事件

        public Cat1ClientViewViewModel()
        {
            this.dispatcherTimer = new DispatcherTimer();
            // At one payload per tick this handles at most ten payloads a second, so a burst of 25
            // payloads arriving together takes about 2.5 s to drain.
            this.dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.dispatcherTimer.Tick += this.DispatcherTimer_Tick;
            this.dispatcherTimer.IsEnabled = true;

            HostAddress = new ObservableCollection<string>();
            // Gathers the machine's IPv4 addresses (AddressFamily InterNetwork) into HostAddress;
            // IPv6 entries fail the string comparison and are skipped.
            foreach (IPAddress item in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (item.AddressFamily.ToString() == "InterNetwork")
                {
                    HostAddress.Add(item.ToString());
                }
            }

            NetshCommand.WlanShowProfile();

            // Builds the QR image once up front so SettingImage has a value before any broker
            // setting is edited.
            this.CreateConfigureQRCode();
        }
        #endregion


        #region Cat1 接收事件
        private Task MqttClient_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            DebugHelper.WriteLine("Subscriber Disconnected");
            // The collection is bound to the view, so the add is marshalled onto the UI dispatcher
            // from the client's callback thread.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                this.Messages.Add(new MessageData(LangProvider.Instance.MQTTClientDisconnected, MessageType.Info, ""));
            });
            this.Connected = false;
            return Task.CompletedTask;
        }

        private Task MqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
        {
            DebugHelper.WriteLine("Subscriber Connected");
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                this.Messages.Add(new MessageData(LangProvider.Instance.MQTTClientConnected, MessageType.Info, ""));
            });
            this.Connected = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Producer side of the queue: it copies the topic, QoS text and payload bytes into a
        /// ReceiveData and does no UI work, leaving that to the timer tick.
        /// </summary>
        private Task MqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            DebugHelper.WriteLine($"Topic: {arg.ApplicationMessage.Topic} | Payload: {arg.ApplicationMessage.ConvertPayloadToString()} | QoS: {arg.ApplicationMessage.QualityOfServiceLevel}");

            if (arg != null)
            {
                lock (this.datas) this.datas.Add(new ReceiveData(arg.ApplicationMessage.Topic, arg.ApplicationMessage.QualityOfServiceLevel.ToString(), arg.ApplicationMessage.PayloadSegment.Array));
            }

            return Task.CompletedTask;
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Only this tick removes items, and it runs on the UI thread, so a nonzero count seen
            // here still holds when the lock is taken.
            if (this.datas.Count > 0)
            {
                ReceiveData receiveData;
                lock (this.datas)
                {
                    receiveData = this.datas[0];
                    this.datas.RemoveAt(0);
                }

                // Decodes the bytes with the system's default code page, the same decoding used
                // below for the keystroke text.
                string text = Encoding.Default.GetString(receiveData.Data, 0, receiveData.Data.Length);
                Messages.Add(new MessageData(text, MessageType.Receive, $"{receiveData.Host}-{receiveData.Port}"));

                if (Messages.Count > 1000)
                {
                    Messages.RemoveAt(0);
                }

                // The flags are read on every payload, so a toggle in the UI applies to the next
                // payload handled.
                if (AutoCopy)
                {
                    ClipboardHelpers.CopyText(text);
                    NotifyIcon.ShowBalloonTip("ScanToolkit", text, NotifyIconInfoType.None, MessageToken.NotifyContent);
                }

                if (AutoOpen && URLHelpers.IsValidURL(text, true))
                {
                    URLHelpers.OpenURL(text);
                }

                if (AutoMail)
                {
                    MailToHelper.OpenSendProgram(text);
                }

                if (Keyboard)
                {
                    List<byte> bytes = new List<byte>();

                    // Splits the payload at each carriage return, typing each part followed by
                    // Enter. For example, "A\rB" types A, Enter, B, Enter. Two '\r' in a row
                    // produce an Enter for the empty part, with a timestamp first if AddDateTime
                    // is set. The '\n' of a "\r\n" pair is not typed.
                    foreach (byte b in receiveData.Data)
                    {
                        if (b == '\r')
                        {
                            if (AddDateTime)
                            {
                                InputHelpers.SendKeyPressText($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}-");
                            }

                            string newText = Encoding.Default.GetString(bytes.ToArray());

                            // Text that the helper flags as containing Chinese is sent as one
                            // string through SendKeys, escaped so its special characters are typed
                            // literally; other text is typed byte by byte.
                            if (RegexHelper.hasChinese(newText))
                            {
                                System.Windows.Forms.SendKeys.SendWait(EscapeSendKeys(newText));
                            }
                            else
                            {
                                InputHelpers.SendKeyPressChars(bytes.ToArray());
                            }

                            InputHelpers.SendKeyPress(VirtualKeyCode.RETURN);
                            bytes.Clear();
                        }
                        else if (b != '\n' || bytes.Count > 0)
                        {
                            bytes.Add(b);
                        }
                    }

                    // Types any trailing text that had no closing '\r', still followed by Enter:
                    // "ABC" types ABC and Enter, while an empty payload types nothing.
                    if (bytes.Count > 0)
                    {
                        if (AddDateTime)
                        {
                            InputHelpers.SendKeyPressText($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}-");
                        }

                        string newText = Encoding.Default.GetString(bytes.ToArray());

                        if (RegexHelper.hasChinese(newText))
                        {
                            System.Windows.Forms.SendKeys.SendWait(EscapeSendKeys(newText));
                        }
                        else
                        {
                            InputHelpers.SendKeyPressChars(bytes.ToArray());
                        }

                        InputHelpers.SendKeyPress(VirtualKeyCode.RETURN);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each SendKeys metacharacter in braces so it is typed as itself: "a+b(c)" becomes
        /// "a{+}b{(}c{)}", and a '{' becomes "{{}".
        /// </summary>
        private static string EscapeSendKeys(string text)
        {
            StringBuilder escaped = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if ("+^%~(){}[]".IndexOf(c) >= 0)
                {
                    escaped.Append('{').Append(c).Append('}');
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }
        #endregion


        #region 设置页面

        public bool SettingIsOpen
        {
            get => this.settingIsOpen;
            set
            {
                this.settingIsOpen = value;
                this.RaisePropertyChanged(() => SettingIsOpen);
            }
        }

        public ObservableCollection<string> HostAddress
        {
            get => this.hostAddress;
            set
            {
                this.hostAddress = value;
                this.RaisePropertyChanged(() => HostAddress);
            }
        }

        /// <summary>
        /// Only stored in settings and raised; unlike the broker fields below, changing it does not
        /// rebuild the QR image.
        /// </summary>
        public bool EnableMQTTBroker
        {
            get => App.Settings.EnableMQTTBroker;
            set
            {
                App.Settings.EnableMQTTBroker = value;
                this.RaisePropertyChanged(() => EnableMQTTBroker);
            }
        }

        /// <summary>
        /// The value lives in App.Settings rather than in a field, and each change regenerates the
        /// QR image so it always shows the current address.
        /// </summary>
        public string BrokerHostAddress
        {
            get => App.Settings.BrokerHostAddress;
            set
            {
                App.Settings.BrokerHostAddress = value;
                this.RaisePropertyChanged(() => BrokerHostAddress);
                this.CreateConfigureQRCode();
            }
        }

        public int BrokerHostPort
        {
            get => App.Settings.BrokerHostPort;
            set
            {
                App.Settings.BrokerHostPort = value;
                this.RaisePropertyChanged(() => BrokerHostPort);
                this.CreateConfigureQRCode();
            }
        }

        public string BrokerUserName
        {
            get => App.Settings.BrokerUserName;
            set
            {
                App.Settings.BrokerUserName = value;
                this.RaisePropertyChanged(() => BrokerUserName);
                this.CreateConfigureQRCode();
            }
        }

        public string BrokerPassword
        {
            get => App.Settings.BrokerPassword;
            set
            {
                App.Settings.BrokerPassword = value;
                this.RaisePropertyChanged(() => BrokerPassword);
                this.CreateConfigureQRCode();
            }
        }

        /// <summary>
        /// Changing the topic also rebuilds the QR image, though the topic is not part of its text;
        /// the new topic takes effect on the next connect, when it is used for the subscription.
        /// </summary>
        public string PublishTopic
        {
            get => App.Settings.PublishTopic;
            set
            {
                App.Settings.PublishTopic = value;
                this.RaisePropertyChanged(() => PublishTopic);
                this.CreateConfigureQRCode();
            }
        }

        public bool AutoCopy
        {
            get => App.Settings.AutoCopy;
            set
            {
                App.Settings.AutoCopy = value;
                this.RaisePropertyChanged(() => AutoCopy);
            }
        }

        public bool AutoOpen
        {
            get => App.Settings.AutoOpen;
            set
            {
                App.Settings.AutoOpen = value;
                this.RaisePropertyChanged(() => AutoOpen);
            }
        }

        public bool AutoMail
        {
            get => App.Settings.AutoMail;
            set
            {
                App.Settings.AutoMail = value;
                this.RaisePropertyChanged(() => AutoMail);
            }
        }

        public bool Keyboard
        {
            get => App.Settings.Keyboard;
            set
            {
                App.Settings.Keyboard = value;
                this.RaisePropertyChanged(() => Keyboard);
            }
        }

        public bool AddDateTime
        {
            get => App.Settings.AddDateTime;
            set
            {
                App.Settings.AddDateTime = value;
                this.RaisePropertyChanged(() => AddDateTime);
            }
        }

        /// <summary>
        /// True only after a successful connect and subscribe, false again after close; both
        /// commands' CanExecute checks read it.
        /// </summary>
        public bool Enabled
        {
            get => this.enabled;
            set
            {
                this.enabled = value;
                this.RaisePropertyChanged(() => Enabled);
            }
        }

        /// <summary>
        /// Follows the client's callbacks, so it can differ from Enabled: if the broker drops the
        /// link, Connected turns false while Enabled stays true.
        /// </summary>
        public bool Connected
        {
            get => this.connected;
            set
            {
                this.connected = value;
                this.RaisePropertyChanged(() => Connected);
            }
        }

        public ObservableCollection<MessageData> Messages
        {
            get => this.messages;
            set
            {
                this.messages = value;
                this.RaisePropertyChanged(() => Messages);
            }
        }
        #endregion


        #region 二维码页面
        public ImageSource SettingImage
        {
            get => this.settingImage;
            set
            {
                this.settingImage = value;
                this.RaisePropertyChanged(() => SettingImage);
            }
        }

        /// <summary>
        /// A new RelayCommand is built on every read; it shares CanOpenConnectMethod, so settings
        /// can be opened only while not Enabled.
        /// </summary>
        public RelayCommand OpenSettingCommand
        {
            get
            {
                return new RelayCommand(this.OpenSettingMethod, this.CanOpenConnectMethod);
            }
        }

        private void OpenSettingMethod()
        {
            this.SettingIsOpen = true;
        }

        private void CreateConfigureQRCode()
        {
            StringBuilder builder = new StringBuilder();
            // With host "h", port 1883, user "u" and password "p" the text is
            // "AT+URL=2,h,1883,u,p"; the topic is not included.
            builder.AppendFormat("AT+URL=2,{0},{1},{2},{3}", this.BrokerHostAddress, this.BrokerHostPort, this.BrokerUserName, this.BrokerPassword);

            // Renders at module size 5, black on white, with the lowest error-correction level.
            this.SettingImage = XamlQRCodeHelper.GetQRCode(builder.ToString(), 5, "#000000", "#FFFFFF", QRCodeGenerator.ECCLevel.L);
        }

        #endregion


        #region 连接页面

        public RelayCommand OpenConnectCommand
        {
            get
            {
                return new RelayCommand(this.OpenConnectMethod, this.CanOpenConnectMethod);
            }
        }

        /// <summary>
        /// A fresh client is created on each connect, and the handlers are attached before
        /// ConnectAsync so the connected callback already reaches this view model. After connecting
        /// it subscribes to PublishTopic. If either step throws, the error is shown, the client is
        /// disposed and Enabled stays false, so Connect stays available. Only on success is the
        /// settings panel closed and Enabled set.
        /// </summary>
        private async void OpenConnectMethod()
        {
            var mqttFactory = new MqttFactory();

            this.mqttClient = mqttFactory.CreateMqttClient();
            var mqttClientOptions = new MqttClientOptionsBuilder().WithTcpServer(this.BrokerHostAddress, this.BrokerHostPort).WithCredentials(this.BrokerUserName, this.BrokerPassword).Build();

            this.mqttClient.ApplicationMessageReceivedAsync += this.MqttClient_ApplicationMessageReceivedAsync;
            this.mqttClient.ConnectedAsync += this.MqttClient_ConnectedAsync;
            this.mqttClient.DisconnectedAsync += this.MqttClient_DisconnectedAsync;
            try
            {
                await this.mqttClient.ConnectAsync(mqttClientOptions, CancellationToken.None);

                var subscribeOptions = mqttFactory.CreateSubscribeOptionsBuilder()
                .WithTopicFilter(topic => { topic.WithTopic(this.PublishTopic); })
                .Build();

                await this.mqttClient.SubscribeAsync(subscribeOptions, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Growl.Error(ex.Message, "TempWindowMessageToken");
                this.mqttClient.Dispose();
                return;
            }

            this.SettingIsOpen = false;

            this.Enabled = true;
        }

        private Task MqttServer_ValidatingConnectionAsync(ValidatingConnectionEventArgs arg)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Settings and Connect are offered only while no connection is Enabled.
        /// </summary>
        private bool CanOpenConnectMethod()
        {
            return !Enabled;
        }

        public RelayCommand CloseConnectCommand
        {
            get
            {
                return new RelayCommand(this.CloseConnectMethod, this.CanCloseConnectMethod);
            }
        }
        /// <summary>
        /// Disconnects before detaching the handlers, so the disconnect callback can still log its
        /// line and clear Connected; the client is then disposed and Enabled cleared, which turns
        /// Connect and Settings back on.
        /// </summary>
        private async void CloseConnectMethod()
        {
            await this.mqttClient.DisconnectAsync();

            this.mqttClient.ApplicationMessageReceivedAsync -= this.MqttClient_ApplicationMessageReceivedAsync;
            this.mqttClient.ConnectedAsync -= this.MqttClient_ConnectedAsync;
            this.mqttClient.DisconnectedAsync -= this.MqttClient_DisconnectedAsync;
            this.mqttClient.Dispose();

            this.Enabled = false;
        }

        private bool CanCloseConnectMethod()
        {
            return Enabled;
        }

        #endregion
    }
}
