using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using HandyControl.Interactivity;
using NetumModule;
using NetumModule.Admin;
using NetumModule.Admin.Wireless;
using NetumModule.Handle.Keyboard;
using NetumModule.Server;
using ScanToolkit.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace ScanToolkit.ViewModel.Modular
{
    /// <summary>
    /// 简单TCP监听ViewModel
    /// </summary>
    public class SimpleServerViewModel : ViewModelBase
    {
        private readonly List<ReceiveData> Received = new List<ReceiveData>();
        private readonly System.Windows.Threading.DispatcherTimer MessageClearTime = new System.Windows.Threading.DispatcherTimer();
        public SimpleServerViewModel()
        {
            MessageClearTime.Interval = TimeSpan.FromSeconds(0.02);
            MessageClearTime.Tick += (a, e) =>
            {
                if (Received.Count > 0)
                {
                    try
                    {
                        ReceiveData data;
                        lock (Received)
                        {
                            data = Received[0];
                            Received.RemoveAt(0);
                        }
                        if (data != null)
                        {
                            App.Current?.Dispatcher.Invoke(() =>
                            {
                                if (Messages.Count > 500) Messages.Clear();
                                Messages.Add(data);
                                if (AutoCopy)
                                {
                                    if (AddDateTime) Clipboard.SetDataObject($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {data.Data}");
                                    else Clipboard.SetDataObject(data.Data);
                                    HandyControl.Controls.Growl.InfoGlobal(Message.GetTips("Message_Copied"));

                                }
                                else if (AutoMail)
                                {
                                    if (Keyboard)
                                        KeyboardInput.SendText(data.Data);
                                }
                            });
                        }
                    }
                    catch (Exception ex) { HandyControl.Controls.Growl.FatalGlobal(ex.Message); }
                }
            };
            MessageClearTime.IsEnabled = true;
            _sModel = new SimpleServer();
            _sModel.UpdateUi += Simple_UpdateUi;
            _sModel.UpdateMessage += Simple_UpdateMessage;
            _sModel.UpdateError += Simple_UpdateError;
            _sModel.ConnectionLost += Simple_ConnectionLost;
            _sModel.SocketMessaged += Simple_SocketMessaged;
            _sModel.DataReceived += Simple_DataReceived;
            SettingImage = Settings.ToolkitSetting.SettingImage;
            foreach (var item in AdminApi.Wireless.GetWiFiNames()) WiFiNames.Add(item);
            foreach (var item in Helper.GetHostAddress()) HostAddress.Add(item);
        }

        private void Simple_SocketMessaged(object a, SocketMessagedEventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        {
            HandyControl.Controls.Growl.FatalGlobal(e.Message);
        });

        private void Simple_UpdateError(object a, ErrorMessagedEventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        { HandyControl.Controls.Growl.FatalGlobal(e.Message); });

        private void Simple_ConnectionLost(object a, SocketReceivedEventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        {
            Connected = _sModel.SimpleConnected;
            Connections = _sModel.Sockets.Count;
        });

        private void Simple_UpdateMessage(object a, SocketMessagedEventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        {
            HandyControl.Controls.Growl.InfoGlobal(e.Message);
        });

        private void Simple_DataReceived(object a, SocketMessagedEventArgs e)
        {
            lock (Received) Received.Add(new ReceiveData(e.Socket, e.Data));
        }

        private void Simple_UpdateUi(object a, EventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        {
            Connected = _sModel.SimpleConnected;
            Connections = _sModel.Sockets.Count;
        });

        private NetumModule.SimpleServer _sModel;
        private bool _settingIsOpen = true;
        private ObservableCollection<string> _HostAddress = new ObservableCollection<string>();
        private ObservableCollection<string> _WiFiNames = new ObservableCollection<string>();
        private bool _connected = false;
        private int _connections = 0;
        private ObservableCollection<MessageData> _messages = new ObservableCollection<MessageData>();
        private ImageSource _settingsimage;
        /// <summary>
        /// 设置页面是否打开
        /// </summary>
        public bool SettingIsOpen
        { get => _settingIsOpen; set => Set(ref _settingIsOpen, value); }
        /// <summary>
        /// 自动开启连接
        /// </summary>
        public bool AutoStart
        { get => Settings.ToolkitSetting.AutoStart; set => Settings.ToolkitSetting.AutoStart = value; }
        /// <summary>
        /// WiFi
        /// </summary>
        public string WiFiName
        { get => Settings.ToolkitSetting.ServerWiFiName; set => Settings.ToolkitSetting.ServerWiFiName = value; }
        /// <summary>
        /// WiFi密码
        /// </summary>
        public string WiFiPassword
        { get => Settings.ToolkitSetting.ServerWiFiPassword; set => Settings.ToolkitSetting.ServerWiFiPassword = value; }
        /// <summary>
        /// 服务器连接地址
        /// </summary>
        public string ServerHostAddress
        { get => Settings.ToolkitSetting.ServerHostAddress; set => Settings.ToolkitSetting.ServerHostAddress = value; }
        /// <summary>
        /// 服务器连接端口
        /// </summary>
        public int ServerHostPort
        { get => Settings.ToolkitSetting.ServerHostPort; set => Settings.ToolkitSetting.ServerHostPort = value; }
        /// <summary>
        /// 自动复制
        /// </summary>
        public bool AutoCopy
        { get => Settings.ToolkitSetting.AutoCopy; set => Settings.ToolkitSetting.AutoCopy = value; }
        /// <summary>
        /// 自动打开
        /// </summary>
        public bool AutoOpen
        { get => Settings.ToolkitSetting.Autoopen; set => Settings.ToolkitSetting.Autoopen = value; }
        /// <summary>
        /// 自动发送邮箱
        /// </summary>
        public bool AutoMail
        { get => Settings.ToolkitSetting.AutoMail; set => Settings.ToolkitSetting.AutoMail = value; }
        /// <summary>
        /// 模拟键盘输入
        /// </summary>
        public bool Keyboard
        { get => Settings.ToolkitSetting.Keyboard; set => Settings.ToolkitSetting.Keyboard = value; }
        /// <summary>
        /// 添加数据时追加时间
        /// </summary>
        public bool AddDateTime
        { get => Settings.ToolkitSetting.AddDateTime; set => Settings.ToolkitSetting.AddDateTime = value; }
        /// <summary>
        /// 主机IP
        /// </summary>
        public ObservableCollection<string> HostAddress
        { get => _HostAddress; set => Set(ref _HostAddress, value); }
        /// <summary>
        /// WiFi列表
        /// </summary>
        public ObservableCollection<string> WiFiNames
        { get => _WiFiNames; set => Set(ref _WiFiNames, value); }
        /// <summary>
        /// 是否连接
        /// </summary>
        public bool Connected
        { get => _connected; set => Set(ref _connected, value); }
        /// <summary>
        /// 当前连接数
        /// </summary>
        public int Connections
        { get => _connections; set => this.Set(ref _connections, value); }
        /// <summary>
        /// 消息记录
        /// </summary>
        public ObservableCollection<MessageData> Messages
        { get => _messages; set => Set(ref _messages, value); }
        /// <summary>
        /// 设置图标
        /// </summary>
        public ImageSource SettingImage
        { get => _settingsimage; set => Set(ref _settingsimage, value); }
        private RelayCommand _loadedCommand;
        /// <summary>
        /// 窗口加载完时运行一次
        /// </summary>
        public RelayCommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new RelayCommand(() =>
        {
            if (AutoStart)
            {
                var name = Settings.ToolkitSetting.ServerWiFiName;
                var pass = Settings.ToolkitSetting.ServerWiFiPassword;
                if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(pass))
                    WiFiChangedCommand.Execute(name);
                else
                {
                    ServerHostAddress = Settings.ToolkitSetting.ServerHostAddress;
                    ServerHostPort = Settings.ToolkitSetting.ServerHostPort;
                    if (_sModel.Start(ServerHostAddress, ServerHostPort))
                    {
                        HandyControl.Controls.Growl.Success(Message.GetTips("Message_Open_Ok"));
                        SettingIsOpen = false;
                    }
                }
            }
        }));


        RelayCommand<object> _WiFiChangedCommand;
        /// <summary>
        /// 应用WiFi
        /// </summary>
        public RelayCommand<object> WiFiChangedCommand => _WiFiChangedCommand ?? (_WiFiChangedCommand = new RelayCommand<object>((Obj) => App.Current.Dispatcher.Invoke(() =>
        {
            if (Obj is string name)
            {
                var pass = Message.GetErrorCode(AdminApi.Wireless.WifiHelp.ConnectByProfile(name));
                WiFiName = name;
                AutoStart = true;
            }
            else if (Obj is bool b)
            {
                if (b)
                {
                    var ssid = Settings.ToolkitSetting.ServerWiFiName;
                    var pass = Settings.ToolkitSetting.ServerWiFiPassword;
                    if (!string.IsNullOrWhiteSpace(ssid) && !string.IsNullOrWhiteSpace(pass))
                    {
                        var code = AdminApi.Wireless.WifiHelp.Connect(ssid, pass);
                        AutoStart = true;
                        CloseConnectCommand.Execute(null);
                    }
                }
                else
                {
                    var code = AdminApi.Wireless.WifiHelp.Connect("", "");
                    AutoStart = false;
                }
            }
        })));

        RelayCommand _openSettingCommand;
        /// <summary>
        /// 打开或关闭设置
        /// </summary>
        public RelayCommand OpenSettingCommand => _openSettingCommand ?? (_openSettingCommand = new RelayCommand(() => App.Current.Dispatcher.Invoke(() =>
        {
            SettingIsOpen = !SettingIsOpen;
            SettingImage = SettingIsOpen ? Settings.ToolkitSetting.SettingImage : Settings.ToolkitSetting.FaceImage;
        })));

        RelayCommand _openConnectCommand;
        /// <summary>
        /// 打开连接
        /// </summary>
        public RelayCommand OpenConnectCommand => _openConnectCommand ?? (_openConnectCommand = new RelayCommand(() => App.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                _sModel.Port = ServerHostPort;
                _sModel.Address = ServerHostAddress;
                if (_sModel.Start(_sModel.Address, _sModel.Port))
                {
                    HandyControl.Controls.Growl.Success(Message.GetTips("Message_Open_Ok"));
                }
            }
            catch { }
        }), () => App.Current?.Dispatcher?.Invoke(() => { try { return !_sModel.SimpleConnected; } catch { return false; } }) ?? false));

        RelayCommand _closeConnectCommand;
        /// <summary>
        /// 关闭连接
        /// </summary>
        public RelayCommand CloseConnectCommand => _closeConnectCommand ?? (_closeConnectCommand = new RelayCommand(() => App.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                if (_sModel.Terminate())
                    HandyControl.Controls.Growl.Success(Message.GetTips("Message_Close_Ok"));
            }
            catch { }
        }), () => App.Current?.Dispatcher?.Invoke(() => { try { return _sModel.SimpleConnected; } catch { return false; } }) ?? false));
    }
}
