using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using HandyControl.Data;
using NetumModule;
using QRCoder;
using ScanToolkit.Common.Enums;
using ScanToolkit.Data;
using ScanToolkit.Models;
using ScanToolkit.Properties.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ScanToolkit.ViewModel.Modular
{
    public class SimpleClientViewModel : ViewModelBase
    {
        /// <summary>
        /// 计时器
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer;
        #region 变量
        /// <summary>
        /// 简易客户端
        /// </summary>
        private SimpleClient simpleClient;
        /// <summary>
        /// 设置界面是否打开
        /// </summary>
        private bool settingIsOpen;
        /// <summary>
        /// WiFi名称
        /// </summary>
        private ObservableCollection<string> wiFiNames;
        private readonly List<ReceiveData> datas = new List<ReceiveData>();
        private bool Enabled;
        private bool connected;
        private ObservableCollection<MessageData> messages = new ObservableCollection<MessageData>();
        private ImageSource settingImage;
        #endregion


        public SimpleClientViewModel()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.IsEnabled = true;
            string[] wiFis = NetshCommand.WlanShowProfile();
            WiFiNames = new ObservableCollection<string>(wiFis);
            CreateConfigureQRCode();
        }

        #region 事件

        private void SimpleClient_OnReconnectEvent(object sender, SocketMessagedEventArgs e)
        {
            DebugHelper.WriteLine(e.Message);
        }

        private void SimpleClient_OnConnectEvent(object sender, SocketMessagedEventArgs e)
        {
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                Messages.Add(new MessageData(LangProvider.Instance.SimpleClientConnect + "." + (e.Socket != null && simpleClient != null && e.Socket.Connected ? e.Socket.RemoteEndPoint.ToString() : ""), MessageType.Info, ""));
            });
            DebugHelper.WriteLine("{0}.{1}", e.Message, e.Socket != null && e.Socket.Connected ? e.Socket.RemoteEndPoint.ToString() : "");
            Connected = simpleClient.Connected;
        }

        private void SimpleClient_OnMessagedEvent(object sender, ErrorMessagedEventArgs e)
        {
            DebugHelper.WriteException(e.Exception, e.Message);
            Growl.Error(e.Message, MessageToken.MainWindow);
        }

        private void SimpleClient_OnReceivedEvent(object sender, SocketReceivedEventArgs e)
        {
            DebugHelper.WriteLine("{0}：{1}", e.Socket != null && e.Socket.Connected ? ((IPEndPoint)e.Socket.RemoteEndPoint).Address.ToString() : "Client", Encoding.Default.GetString(e.Data));
            if (e.Socket != null && simpleClient != null && e.Socket.Connected)
            {
                string host = ((IPEndPoint)e.Socket.RemoteEndPoint).Address.ToString();
                string port = ((IPEndPoint)e.Socket.RemoteEndPoint).Port.ToString();
                lock (datas) datas.Add(new ReceiveData(host, port, e.Data));
            }
        }
        private void SimpleClient_OnDisconnectEvent(object sender, SocketMessagedEventArgs e)
        {
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                Messages.Add(new MessageData(LangProvider.Instance.SimpleClientDisconnect + "." + (e.Socket != null && simpleClient != null && e.Socket.Connected ? e.Socket.RemoteEndPoint.ToString() : ""), MessageType.Info, ""));
            });
            DebugHelper.WriteLine("{0}.{1}", e.Message, e.Socket != null && e.Socket.Connected ? e.Socket.RemoteEndPoint.ToString() : "");
            Connected = simpleClient.Connected;
        }
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (datas.Count > 0)
            {
                ReceiveData receive;
                lock (datas)
                {
                    receive = datas[0];
                    _ = datas.Remove(receive);
                }
                string message = Encoding.Default.GetString(receive.Data, 0, receive.Data.Length);
                Messages.Add(new MessageData(message, MessageType.Receive, receive.Host + "-" + receive.Port));
                if (Messages.Count > 1000)
                {
                    Messages.RemoveAt(0);
                }
                if (AutoCopy)
                {
                    ClipboardHelpers.CopyText(message);
                    NotifyIcon.ShowBalloonTip("ScanToolkit", message, NotifyIconInfoType.None, MessageToken.NotifyContent);
                }
                if (AutoOpen)
                {
                    if (URLHelpers.IsValidURL(message, true))
                    {
                        URLHelpers.OpenURL(message);
                    }
                }
                if (AutoMail)
                {
                    MailToHelper.OpenSendProgram(message);
                }
                if (Keyboard)
                {
                    List<byte> bytes = new List<byte>();
                    foreach (byte b in receive.Data)
                    {
                        if (b == 13)
                        {
                            if (AddDateTime)
                            {
                                _ = InputHelpers.SendKeyPressText($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}-");
                            }
                            string bufferStr = Encoding.Default.GetString(bytes.ToArray());
                            if (RegexHelper.hasChinese(bufferStr))
                            {
                                System.Windows.Forms.SendKeys.SendWait(EscapeSendKeysText(bufferStr));
                            }
                            else
                            {
                                _ = InputHelpers.SendKeyPressChars(bytes.ToArray());
                            }
                            _ = InputHelpers.SendKeyPress(VirtualKeyCode.ENTER);
                            bytes.Clear();
                        }
                        else if (b != 10 || bytes.Count > 0) // 回车后的换行符（CR LF）不单独输入
                        {
                            bytes.Add(b);
                        }
                    }
                    if (bytes.Count > 0)
                    {
                        if (AddDateTime)
                        {
                            _ = InputHelpers.SendKeyPressText($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}-");
                        }
                        string bufferStr = Encoding.Default.GetString(bytes.ToArray());
                        if (RegexHelper.hasChinese(bufferStr))
                        {
                            System.Windows.Forms.SendKeys.SendWait(EscapeSendKeysText(bufferStr));
                        }
                        else
                        {
                            _ = InputHelpers.SendKeyPressChars(bytes.ToArray());
                        }
                        _ = InputHelpers.SendKeyPress(VirtualKeyCode.ENTER);
                    }
                }
            }
        }

        /// <summary>
        /// 将文本中的SendKeys特殊字符用大括号括起，使其按原样输入
        /// </summary>
        internal static string EscapeSendKeysText(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if ("+^%~(){}[]".IndexOf(c) >= 0)
                {
                    _ = builder.Append('{').Append(c).Append('}');
                }
                else
                {
                    _ = builder.Append(c);
                }
            }
            return builder.ToString();
        }
        #endregion

        #region 属性
        public bool SettingIsOpen
        {
            get => settingIsOpen;
            set
            {
                settingIsOpen = value;
                RaisePropertyChanged(() => SettingIsOpen);
            }
        }

        /// <summary>
        /// WiFi名称
        /// </summary>
        public string WiFiName
        {
            get => App.Settings.WiFiName;
            set
            {
                App.Settings.WiFiName = value;
                RaisePropertyChanged(() => WiFiName);
                CreateConfigureQRCode();
            }
        }
        /// <summary>
        /// WiFi密码
        /// </summary>
        public string WiFiPassword
        {
            get => App.Settings.WiFiPassword;
            set
            {
                App.Settings.WiFiPassword = value;
                RaisePropertyChanged(() => WiFiPassword);
                CreateConfigureQRCode();
            }
        }
        /// <summary>
        /// 客户端。允许连接到此电脑的远程IP地址
        /// </summary>
        public string ClientHostAddress
        {
            get => App.Settings.ClientHostAddress;
            set
            {
                App.Settings.ClientHostAddress = value;
                RaisePropertyChanged(() => ClientHostAddress);
                CreateConfigureQRCode();
            }
        }

        /// <summary>
        /// 客户端。连接此电脑的远程端口
        /// </summary>
        public int ClientHostPort
        {
            get => App.Settings.ClientHostPort;
            set
            {
                App.Settings.ClientHostPort = value;
                RaisePropertyChanged(() => ClientHostPort);
                CreateConfigureQRCode();
            }
        }


        /// <summary>
        /// 自动复制到剪切板
        /// </summary>
        public bool AutoCopy
        {
            get => App.Settings.AutoCopy;
            set
            {
                App.Settings.AutoCopy = value;
                RaisePropertyChanged(() => AutoCopy);
            }
        }
        /// <summary>
        /// 自动打开链接
        /// </summary>
        public bool AutoOpen
        {
            get => App.Settings.AutoOpen;
            set
            {
                App.Settings.AutoOpen = value;
                RaisePropertyChanged(() => AutoOpen);
            }
        }
        /// <summary>
        /// 自动发送消息
        /// </summary>
        public bool AutoMail
        {
            get => App.Settings.AutoMail;
            set
            {
                App.Settings.AutoMail = value;
                RaisePropertyChanged(() => AutoMail);
            }
        }

        /// <summary>
        /// 自动键盘录入
        /// </summary>
        public bool Keyboard
        {
            get => App.Settings.Keyboard;
            set
            {
                App.Settings.Keyboard = value;
                RaisePropertyChanged(() => Keyboard);
            }
        }
        /// <summary>
        /// 自动添加日期时间
        /// </summary>
        public bool AddDateTime
        {
            get => App.Settings.AddDateTime;
            set
            {
                App.Settings.AddDateTime = value;
                RaisePropertyChanged(() => AddDateTime);
            }
        }

        /// <summary>
        /// WiFi名称
        /// </summary>
        public ObservableCollection<string> WiFiNames
        {
            get => wiFiNames;
            set
            {
                wiFiNames = value;
                RaisePropertyChanged(() => WiFiNames);
            }
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool Connected
        {
            get => connected;
            set
            {
                connected = value;
                RaisePropertyChanged(() => Connected);
            }
        }
        /// <summary>
        /// 消息记录
        /// </summary>
        public ObservableCollection<MessageData> Messages
        {
            get => messages;
            set
            {
                messages = value;
                RaisePropertyChanged(() => Messages);
            }
        }

        /// <summary>
        /// 配置界面二维码图像
        /// </summary>
        public ImageSource SettingImage
        {
            get => settingImage;
            set
            {
                settingImage = value;
                RaisePropertyChanged(() => SettingImage);
            }
        }

        #endregion
        #region 命令

        public RelayCommand<object> WiFiChangedCommand
        {
            get => new RelayCommand<object>(WiFiChangedMethod);
        }

        private void WiFiChangedMethod(object value)
        {
            if (value is SelectionChangedEventArgs eventArgs && eventArgs.AddedItems.Count > 0)
            {
                WiFiPassword = NetshCommand.GetPasswordBySSId(eventArgs.AddedItems[0].ToString());
            }
        }
        /// <summary>
        /// 配置
        /// </summary>
        public RelayCommand OpenSettingCommand
        {
            get => new RelayCommand(OpenSettingMethod, CanOpenConnectMethod);
        }

        private void OpenSettingMethod()
        {
            SettingIsOpen = true;
        }


        /// <summary>
        /// 生成配置二维码图
        /// </summary>
        private void CreateConfigureQRCode()
        {
            StringBuilder stringBuilder = new StringBuilder();
            _ = stringBuilder.AppendFormat("AT+SOCK=TCPS,{0},{1}", ClientHostPort, ClientHostAddress);
            _ = stringBuilder.Append(";");
            if (WiFiPassword == "")
            {
                _ = stringBuilder.AppendFormat("AT+RAP={0}", WiFiName);
            }
            else
            {
                _ = stringBuilder.AppendFormat("AT+RAP={0},{1}", WiFiName, WiFiPassword);
            }
            SettingImage = XamlQRCodeHelper.GetQRCode(stringBuilder.ToString(), 5, "#000000", "#FFFFFF", QRCodeGenerator.ECCLevel.L);
        }
        /// <summary>
        /// 进入网口连接界面命令
        /// </summary>
        public RelayCommand OpenConnectCommand
        {
            get => new RelayCommand(OpenConnectMethod, CanOpenConnectMethod);
        }


        /// <summary>
        /// 进入网口连接界面方法
        /// </summary>
        private void OpenConnectMethod()
        {
            simpleClient = new SimpleClient(App.Settings.ClientHostAddress, App.Settings.ClientHostPort);
            simpleClient.OnReconnectEvent += SimpleClient_OnReconnectEvent;
            simpleClient.OnConnectEvent += SimpleClient_OnConnectEvent;
            simpleClient.OnMessagedEvent += SimpleClient_OnMessagedEvent;
            simpleClient.OnReceivedEvent += SimpleClient_OnReceivedEvent;
            simpleClient.OnDisconnectEvent += SimpleClient_OnDisconnectEvent;
            simpleClient.IsReconnection = true;
            simpleClient.Connect();
            SettingIsOpen = false;
            Enabled = true;
            Messages.Add(new MessageData(LangProvider.Instance.SimpleClientActive, MessageType.Info, ""));
        }

        private bool CanOpenConnectMethod()
        {
            return !Enabled;
        }




        /// <summary>
        /// 退出网口连接界面命令
        /// </summary>
        public RelayCommand CloseConnectCommand
        {
            get => new RelayCommand(CloseConnectMethod, CanCloseConnectMethod);
        }

        /// <summary>
        /// 退出网口连接界面方法
        /// </summary>
        private void CloseConnectMethod()
        {
            simpleClient.OnReconnectEvent -= SimpleClient_OnReconnectEvent;
            simpleClient.OnConnectEvent -= SimpleClient_OnConnectEvent;
            simpleClient.OnMessagedEvent -= SimpleClient_OnMessagedEvent;
            simpleClient.OnReceivedEvent -= SimpleClient_OnReceivedEvent;
            simpleClient.OnDisconnectEvent -= SimpleClient_OnDisconnectEvent;
            simpleClient.IsReconnection = false;
            simpleClient.Disconnect();

            Enabled = false;
            Connected = false;
            Messages.Add(new MessageData(LangProvider.Instance.SimpleClientDeActive, MessageType.Info, ""));
        }
        private bool CanCloseConnectMethod()
        {
            return Enabled;
        }
        #endregion

    }
}
