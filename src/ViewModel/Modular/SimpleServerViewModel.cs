using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using NetumModule;
using QRCoder;
using ScanToolkit.Common.Enums;
using ScanToolkit.Data;
using ScanToolkit.Models;
using ScanToolkit.Properties.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ScanToolkit.ViewModel.Modular
{
    public class SimpleServerViewModel : ViewModelBase
    {
        private readonly DispatcherTimer dispatcherTimer;                                                               // 调度程序计时器

        private readonly List<ReceiveData> datas = new List<ReceiveData>();                                             // 数据链表

        private SimpleServer simpleServer;                                                                              // Socket服务器

        private bool settingIsOpen;                                                                                     // 设置界面是否打开

        private ObservableCollection<string> hostAddress;                                                               // 本机地址集合

        private ObservableCollection<string> wiFiNames;                                                                 // WiFi地址集合

        private bool connected;                                                                                         // 是否已经连接

        private int connections;                                                                                        // 已经连接数量

        private ObservableCollection<MessageData> messages = new ObservableCollection<MessageData>();                   // 消息集合

        private ImageSource settingImage;                                                                               // 设置二维码

        /// <summary>
        /// 构造函数
        /// </summary>
        public SimpleServerViewModel()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.IsEnabled = true;
            //--------------------------------------------------------
            simpleServer = new SimpleServer(App.Settings.ServerHostPort);
            //--------------------------------------------------------
            HostAddress = new ObservableCollection<string>();
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    HostAddress.Add(ip.ToString());
                }
            }
            //--------------------------------------------------------
            string[] profileNames = NetshCommand.WlanShowProfile();
            //--------------------------------------------------------
            WiFiNames = new ObservableCollection<string>(profileNames);
            //--------------------------------------------------------
            CreateConfigureQRCode();
        }

        /// <summary>
        /// 当服务器收听事件发生时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleServer_OnListenEvent(object sender, SocketMessagedEventArgs e)
        {
            DebugHelper.WriteLine("The server listening is ready.");
        }

        /// <summary>
        /// 当服务器连接事件发生时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleServer_OnConnectEvent(object sender, SocketMessagedEventArgs e)
        {
            DispatcherHelper.UIDispatcher.Invoke(new Action(() => { Messages.Add(new MessageData(LangProvider.Instance.SimpleServerConnect + "." + (e.Socket != null && simpleServer != null && e.Socket.Connected == true ? e.Socket.RemoteEndPoint.ToString() : ""), MessageType.Info)); }));

            DebugHelper.WriteLine("Client connection succeeded.{0}", e.Socket != null && simpleServer != null && e.Socket.Connected == true ? simpleServer.IndexOf(e.Socket) + "-" + e.Socket.RemoteEndPoint.ToString() : "");

            Connected = simpleServer.ActiveConnections > 0;
            Connections = simpleServer.ActiveConnections;
        }

        /// <summary>
        /// 当服务器消息事件发生时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleServer_OnMessagedEvent(object sender, ErrorMessagedEventArgs e)
        {
            DebugHelper.WriteException(e.Exception, e.Message);

            HandyControl.Controls.Growl.Error(e.Message, MessageToken.MainWindow);
        }

        /// <summary>
        /// 当服务器收到数据事件发生时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleServer_OnReceivedEvent(object sender, SocketReceivedEventArgs e)
        {
            DebugHelper.WriteLine("{0}：{1}", e.Socket != null && simpleServer != null && e.Socket.Connected == true ? ((IPEndPoint)e.Socket.RemoteEndPoint).Address.ToString() : "Server", Encoding.Default.GetString(e.Data));

            if (e.Socket != null && simpleServer != null && e.Socket.Connected == true)
            {
                string host = ((IPEndPoint)e.Socket.RemoteEndPoint).Address.ToString();
                string port = ((IPEndPoint)e.Socket.RemoteEndPoint).Port.ToString();

                lock (datas) datas.Add(new ReceiveData(host, port, e.Data));
            }
        }

        /// <summary>
        /// 当连接断开事件发生时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleServer_OnDisconnectEvent(object sender, SocketMessagedEventArgs e)
        {
            DispatcherHelper.UIDispatcher.Invoke(new Action(() => { Messages.Add(new MessageData(LangProvider.Instance.SimpleServerDisconnect + "." + (e.Socket != null && simpleServer != null && e.Socket.Connected == true ? simpleServer.IndexOf(e.Socket) + "-" + e.Socket.RemoteEndPoint.ToString() : ""), MessageType.Info)); }));

            DebugHelper.WriteLine("The client is disconnected.{0}", e.Socket != null && simpleServer != null && e.Socket.Connected == true ? simpleServer.IndexOf(e.Socket) + "-" + e.Socket.RemoteEndPoint.ToString() : "");

            Connected = simpleServer.ActiveConnections > 0;
            Connections = simpleServer.ActiveConnections;
        }

        /// <summary>
        /// 获取谷歌浏览器的地址
        /// </summary>
        /// <returns></returns>
        private static string GetChromePath()
        {
            string regPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\chrome.exe";
            try
            {
                using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (registryKey is object)
                    {
                        var chromeBinary = registryKey.GetValue(string.Empty);

                        if (chromeBinary is object)
                            return chromeBinary.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("出现错误: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 当计时器到时时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            //--------------------------------------------------------
            // 如果集合中有数据
            //--------------------------------------------------------
            if (datas.Count > 0)
            {
                ReceiveData data;
                lock (datas)
                {
                    data = datas[0];
                    datas.RemoveAt(0);
                }

                //--------------------------------------------------------
                // 数据
                //--------------------------------------------------------
                string text = Encoding.Default.GetString(data.Data, 0, data.Data.Length);

                DebugHelper.WriteLine(data.Host + "-" + data.Port + ":" + text);

                //--------------------------------------------------------
                // 生成消息
                //--------------------------------------------------------
                Messages.Add(new MessageData(text, MessageType.Receive, data.Host + "-" + data.Port));
                if (Messages.Count > 1000)
                    Messages.RemoveAt(0);

                //--------------------------------------------------------
                // 如果自动复制
                //--------------------------------------------------------
                if (AutoCopy)
                {
                    ClipboardHelpers.CopyText(text);
                    HandyControl.Controls.NotifyIcon.ShowBalloonTip("ScanToolkit", text, HandyControl.Data.NotifyIconInfoType.None, MessageToken.NotifyContent);
                }

                //--------------------------------------------------------
                // 如果自动打开
                //--------------------------------------------------------
                if (AutoOpen)
                {
                    if (URLHelpers.IsValidURL(text, true))
                    {
                        URLHelpers.OpenURL(text);
                    }

                    if (URLHelpers.IsFileURL(text))
                    {
                        if(string.IsNullOrEmpty(GetChromePath()) == true)
                        {
                            HandyControl.Controls.MessageBox.Show("The installation path of Google Chrome was not found.");
                        }
                        else
                        {
                            HelpersOptions.BrowserPath = GetChromePath();
                            URLHelpers.OpenURL(text);
                        }
                    }
                }

                //--------------------------------------------------------
                // 如果自动邮件
                //--------------------------------------------------------
                if (AutoMail)
                {
                    MailToHelper.OpenSendProgram(text);
                }

                //--------------------------------------------------------
                // 如果模拟键盘
                //--------------------------------------------------------
                if (Keyboard)
                {
                    List<byte> keyData = new List<byte>();

                    foreach (byte b in data.Data)
                    {
                        // 以回车符区分数据包
                        if (b == 0x0D)
                        {                            
                            // 增加日期时间
                            if (AddDateTime)
                            {
                                InputHelpers.SendKeyPressText(string.Format("{0:yyyy-MM-dd HH:mm:ss}-", DateTime.Now));
                            }
                                                        
                            // 数据
                            string newText = Encoding.Default.GetString(keyData.ToArray());
                            bool isHZ = RegexHelper.hasChinese(newText);

                            // 输入
                            if (isHZ == true)
                            {
                                System.Windows.Forms.SendKeys.SendWait(SimpleClientViewModel.EscapeSendKeysText(newText));
                            }
                            else
                            {
                                InputHelpers.SendKeyPressChars(keyData.ToArray());
                            }

                            // 回车
                            InputHelpers.SendKeyPress(VirtualKeyCode.RETURN);

                            keyData.Clear();
                        }
                        else if (b != 0x0A || keyData.Count > 0) // 回车后的换行符（CR LF）不单独输入
                        {
                            keyData.Add(b);
                        }
                    }

                    // 处理最后残留
                    if (keyData.Count > 0)
                    {
                        // 增加日期时间
                        if (AddDateTime)
                        {
                            InputHelpers.SendKeyPressText(string.Format("{0:yyyy-MM-dd HH:mm:ss}-", DateTime.Now));
                        }
                        
                        // 数据
                        string newText = Encoding.Default.GetString(keyData.ToArray());
                        bool isHZ = RegexHelper.hasChinese(newText);

                        // 输入
                        if (isHZ == true)
                        {
                            System.Windows.Forms.SendKeys.SendWait(SimpleClientViewModel.EscapeSendKeysText(newText));
                        }
                        else
                        {
                            InputHelpers.SendKeyPressChars(keyData.ToArray());
                        }

                        // 回车
                        InputHelpers.SendKeyPress(VirtualKeyCode.RETURN);
                    }
                }
            }
        }

        /// <summary>
        /// 设置界面是否打开
        /// </summary>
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
        /// 自动启动
        /// </summary>
        public bool AutoStart
        {
            get => App.Settings.AutoStart;
            set
            {
                App.Settings.AutoStart = value;
                RaisePropertyChanged(() => AutoStart);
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
        /// 服务器主机地址
        /// </summary>
        public string ServerHostAddress
        {
            get => App.Settings.ServerHostAddress;
            set
            {
                App.Settings.ServerHostAddress = value;
                RaisePropertyChanged(() => ServerHostAddress);

                CreateConfigureQRCode();
            }
        }

        /// <summary>
        /// 服务器主机端口
        /// </summary>
        public int ServerHostPort
        {
            get => App.Settings.ServerHostPort;
            set
            {
                App.Settings.ServerHostPort = value;
                RaisePropertyChanged(() => ServerHostPort);

                CreateConfigureQRCode();
            }
        }

        /// <summary>
        /// 自动复制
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
        /// 自动打开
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
        /// 自动邮件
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
        /// 模拟键盘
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
        /// 添加日期时间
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
        /// 本机地址集合
        /// </summary>
        public ObservableCollection<string> HostAddress
        {
            get => hostAddress;
            set
            {
                hostAddress = value;
                RaisePropertyChanged(() => HostAddress);
            }
        }

        /// <summary>
        /// WiFi地址集合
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
        /// 是否已经连接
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
        /// 已经连接数量
        /// </summary>
        public int Connections
        {
            get => connections;
            set
            {
                connections = value;
                RaisePropertyChanged(() => Connections);
            }
        }

        /// <summary>
        /// 消息集合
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
        /// 设置二维码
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

        /// <summary>
        /// 加载命令
        /// </summary>
        public RelayCommand LoadedCommand => new RelayCommand(LoadedMethod);

        /// <summary>
        /// 加载方法
        /// </summary>
        private void LoadedMethod()
        {
            if(AutoStart && CanOpenConnectMethod())
            {
                OpenConnectMethod();
            }
        }

        /// <summary>
        /// 当选择WiFi添加时的命令
        /// </summary>
        public RelayCommand<object> WiFiChangedCommand => new RelayCommand<object>(WiFiChangedMethod);

        /// <summary>
        /// 当选择WiFi添加时的方法
        /// </summary>
        /// <param name="value"></param>
        private void WiFiChangedMethod(object value)
        {
            SelectionChangedEventArgs arg = value as SelectionChangedEventArgs;
            if(arg is object && arg.AddedItems.Count > 0)
            {
                WiFiPassword = NetshCommand.GetPasswordBySSId(arg.AddedItems[0].ToString());
            }
        }

        /// <summary>
        /// 打开设置
        /// </summary>
        public RelayCommand OpenSettingCommand => new RelayCommand(OpenSettingMethod, CanOpenConnectMethod);

        /// <summary>
        /// 打开设置方法
        /// </summary>
        private void OpenSettingMethod()
        {
            SettingIsOpen = true;
        }

        /// <summary>
        /// 创建配置二维码
        /// </summary>
        private void CreateConfigureQRCode()
        {
            //------------------------------------------------------
            // 生成配置内容
            //------------------------------------------------------
            StringBuilder builder = new StringBuilder();

            // 网络服务器设置
            builder.AppendFormat("AT+SOCK=TCPC,{0},{1},{2}", ServerHostPort, ServerHostAddress, ServerHostPort);
            builder.Append(";");       
            
            // WiFi设置
            if (WiFiPassword == "")
            {
                builder.AppendFormat("AT+RAP={0}", WiFiName);
            }    
            else
            {
                builder.AppendFormat("AT+RAP={0},{1}", WiFiName, WiFiPassword);
            }

            //------------------------------------------------------
            // 生成二维码
            //------------------------------------------------------
            SettingImage = XamlQRCodeHelper.GetQRCode(builder.ToString(), 5, "#000000", "#FFFFFF", QRCodeGenerator.ECCLevel.L);
        }

        /// <summary>
        /// 打开连接命令
        /// </summary>
        public RelayCommand OpenConnectCommand => new RelayCommand(OpenConnectMethod, CanOpenConnectMethod);

        /// <summary>
        /// 打开连接方法
        /// </summary>
        private void OpenConnectMethod()
        {
            //------------------------------------------------------
            // 服务器
            //------------------------------------------------------
            simpleServer = new SimpleServer(App.Settings.ServerHostPort);
            simpleServer.OnListenEvent += SimpleServer_OnListenEvent;
            simpleServer.OnConnectEvent += SimpleServer_OnConnectEvent;
            simpleServer.OnMessagedEvent += SimpleServer_OnMessagedEvent;
            simpleServer.OnReceivedEvent += SimpleServer_OnReceivedEvent;
            simpleServer.OnDisconnectEvent += SimpleServer_OnDisconnectEvent;
            simpleServer.Active();
            //------------------------------------------------------
            SettingIsOpen = false;
            //------------------------------------------------------
            DebugHelper.WriteLine(LangProvider.Instance.SimpleServerActive);

            Messages.Add(new MessageData(LangProvider.Instance.SimpleServerActive, MessageType.Info));
        }

        /// <summary>
        /// 是否可以打开指令
        /// </summary>
        /// <returns></returns>
        private bool CanOpenConnectMethod()
        {
            return simpleServer.Listening == false;
        }

        /// <summary>
        /// 关闭连接命令
        /// </summary>
        public RelayCommand CloseConnectCommand => new RelayCommand(CloseConnectMethod, CanCloseConnectMethod);

        /// <summary>
        /// 关闭连接方法
        /// </summary>
        private void CloseConnectMethod()
        {
            simpleServer.OnListenEvent -= SimpleServer_OnListenEvent;
            simpleServer.OnConnectEvent -= SimpleServer_OnConnectEvent;
            simpleServer.OnMessagedEvent -= SimpleServer_OnMessagedEvent;
            simpleServer.OnReceivedEvent -= SimpleServer_OnReceivedEvent;
            simpleServer.OnDisconnectEvent -= SimpleServer_OnDisconnectEvent;
            simpleServer.DeActive();
            Connected = false;
            Connections = 0;
            //------------------------------------------------------
            DebugHelper.WriteLine(LangProvider.Instance.SimpleServerDeActive);
            Messages.Add(new MessageData(LangProvider.Instance.SimpleServerDeActive, MessageType.Info));
        }

        /// <summary>
        /// 是否可以关闭指令
        /// </summary>
        /// <returns></returns>
        private bool CanCloseConnectMethod()
        {
            return simpleServer.Listening == true;
        }
    }
}
