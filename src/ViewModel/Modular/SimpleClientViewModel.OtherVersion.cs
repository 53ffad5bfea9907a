using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using HandyControl.Interactivity;
using HandyControl.Tools.Extension;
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
    /// 简单TCP连接ViewModel
    /// </summary>
    public class SimpleClientViewModel : ViewModelBase
    {
        private readonly List<ReceiveData> Received = new List<ReceiveData>();
        private readonly System.Windows.Threading.DispatcherTimer MessageClearTime = new System.Windows.Threading.DispatcherTimer();
        public SimpleClientViewModel()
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
            _simple = new SimpleClient();
            _simple.UpdateUi += Simple_UpdateUi;
            _simple.UpdateMessage += Simple_UpdateMessage;
            _simple.UpdateError += Simple_UpdateError;
            _simple.ConnectionLost += Simple_ConnectionLost;
            _simple.SocketMessaged += Simple_SocketMessaged;
            _simple.DataReceived += Simple_DataReceived;
            SettingImage = Settings.ToolkitSetting.SettingImage;
            foreach (var item in AdminApi.Wireless.GetWiFiNames()) WiFiNames.Add(item);
            if (Settings.ToolkitSetting.AutoStart)
            {
                var name = Settings.ToolkitSetting.ClientWiFiName;
                var pass = Settings.ToolkitSetting.ClientWiFiPassword;
                if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(pass))
                    WiFiChangedCommand.Execute(name);
                else
                {
                    ClientHostAddress = Settings.ToolkitSetting.ClientHostAddress;
                    ClientHostPort = Settings.ToolkitSetting.ClientHostPort;
                    if (_simple.Connect(ClientHostAddress, ClientHostPort)) SettingIsOpen = false;
                }
            }
        }

        private void Simple_SocketMessaged(object a, SocketMessagedEventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        {
            HandyControl.Controls.Growl.FatalGlobal(e.Message);
        });

        private void Simple_UpdateError(object a, ErrorMessagedEventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        { HandyControl.Controls.Growl.FatalGlobal(e.Message); });

        private void Simple_ConnectionLost(object a, SocketReceivedEventArgs e) => App.Current?.Dispatcher.Invoke(() =>
        {
            Connected = _simple.ClientConnected;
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
            Connected = _simple.ClientConnected;
        });

        private NetumModule.SimpleClient _simple;
        private bool _settingIsOpen = true;
        private ObservableCollection<string> _WiFiNames = new ObservableCollection<string>();
        private bool Enabled = false;
        private bool _connected = false;
        private ObservableCollection<MessageData> _messages = new ObservableCollection<MessageData>();
        private ImageSource _settingsimage;
        /// <summary>
        /// 设置页面是否打开
        /// </summary>
        public bool SettingIsOpen
        { get => _settingIsOpen; set => Set(ref _settingIsOpen, value); }
        /// <summary>
        /// 本次连接WiFi
        /// </summary>
        public string WiFiName
        { get => Settings.ToolkitSetting.ClientWiFiName; set => Settings.ToolkitSetting.ClientWiFiName = value; }
        /// <summary>
        /// 本次连接WiFidge密码
        /// </summary>
        public string WiFiPassword
        { get => Settings.ToolkitSetting.ClientWiFiPassword; set => Settings.ToolkitSetting.ClientWiFiPassword = value; }
        /// <summary>
        /// 本次连接服务端地址
        /// </summary>
        public string ClientHostAddress
        { get => Settings.ToolkitSetting.ClientHostAddress; set => Settings.ToolkitSetting.ClientHostAddress = value; }
        /// <summary>
        /// 本次连接服务端端口
        /// </summary>
        public int ClientHostPort
        { get => Settings.ToolkitSetting.ClientHostPort; set => Settings.ToolkitSetting.ClientHostPort = value; }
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
        /// WiFi列表
        /// </summary>
        public ObservableCollection<string> WiFiNames
        { get => _WiFiNames; set => Set(ref _WiFiNames, value); }
        /// <summary>
        /// 是否连接
        /// </summary>
        public bool Connected { get => _connected; set => this.Set(ref _connected, value); }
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

        RelayCommand<object> _WiFiChangedCommand;
        /// <summary>
        /// 应用WiFi
        /// </summary>
        public RelayCommand<object> WiFiChangedCommand => _WiFiChangedCommand ?? (_WiFiChangedCommand = new RelayCommand<object>((Obj) => App.Current.Dispatcher.Invoke(() =>
        {
            if (Obj is string name)
            {
                var pass = Message.GetErrorCode(AdminApi.Wireless.WifiHelp.ConnectByProfile(name), true);
                WiFiName = name;
                Settings.ToolkitSetting.AutoStart = true;
                Enabled = pass;
            }
            else if (Obj is bool b)
            {
                if (b)
                {
                    var ssid = Settings.ToolkitSetting.ClientWiFiName;
                    var pass = Settings.ToolkitSetting.ClientWiFiPassword;
                    if (!string.IsNullOrWhiteSpace(ssid) && !string.IsNullOrWhiteSpace(pass))
                    {
                        var code = AdminApi.Wireless.WifiHelp.Connect(ssid, pass);
                        Enabled = Message.GetErrorCode(code);
                        Settings.ToolkitSetting.AutoStart = true;
                    }
                }
                else
                {
                    Enabled = false;
                    var code = AdminApi.Wireless.WifiHelp.Connect("", "");
                    Settings.ToolkitSetting.AutoStart = false;
                }
            }
            if (Enabled)
            {
                if (_simple.Connect(ClientHostAddress, ClientHostPort)) SettingIsOpen = false;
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
                var address = ClientHostAddress;
                _simple.BeginCheck = true;
                _simple.Port = ClientHostPort;
                _simple.Address = address;
                _simple.Connect(address, ClientHostPort);
            }
            catch { }
        }), () => App.Current?.Dispatcher?.Invoke(() => { try { return !_simple.ClientConnected; } catch { return false; } }) ?? false));

        RelayCommand _closeConnectCommand;
        /// <summary>
        /// 关闭连接
        /// </summary>
        public RelayCommand CloseConnectCommand => _closeConnectCommand ?? (_closeConnectCommand = new RelayCommand(() => App.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                if (_simple.ClientConnected)
                    _simple.Close();
            }
            catch { }
        }), () => App.Current?.Dispatcher?.Invoke(() => { try { return _simple.ClientConnected; } catch { return false; } }) ?? false));
    }
}
