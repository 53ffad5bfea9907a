using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using HandyControl.Controls;
using HandyControl.Properties.Langs;
using Microsoft.Win32;
using NetumModule;
using ScanToolkit.Models;
using ScanToolkit.Models.Json;
using ScanToolkit.Tools;
using SimpleUpdater;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.MessageBox;

namespace ScanToolkit.ViewModel.Modular
{
    public class MultipleRegionViewModel : ViewModelBase
    {
        private readonly List<ReceiveData> _messages;
        private readonly DispatcherTimer _timer;
        private SimpleServer _server;
        private bool _settingIsOpen;
        private ObservableCollection<string> _hostAddress;
        private ObservableCollection<string> _wiFiNames;
        private bool _connected;
        private int _connections;
        private ObservableCollection<MessageList> _messageList;
        private ImageSource _settingImage;

        public bool SettingIsOpen { set => Set(ref _settingIsOpen, value); get => _settingIsOpen; }
        public string WiFiName { set; get; }
        public string WiFiPassword { set; get; }
        public string ServerHostAddress { set; get; }
        public int ServerHostPort { set; get; }
        public bool AutoCopy { set; get; }
        public bool AutoOpen { set; get; }
        public bool AutoMail { set; get; }
        public bool Keyboard { set; get; }
        public bool AddDateTime { set; get; }
        public ObservableCollection<string> HostAddress { set => Set(ref _hostAddress, value); get => _hostAddress; }
        public ObservableCollection<string> WiFiNames { set => Set(ref _wiFiNames, value); get => _wiFiNames; }
        public bool Connected { set => Set(ref _connected, value); get => _connected; }
        public int Connections { set => Set(ref _connections, value); get => _connections; }
        public ObservableCollection<MessageList> Messages { set => Set(ref _messageList, value); get => _messageList; }
        public ImageSource SettingImage { set => Set(ref _settingImage, value); get => _settingImage; }

        public MultipleRegionViewModel()
        {
            _messages = new List<ReceiveData>();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            Settings settings;
            if (!GlobalSetting.ReadJsonData("Setting.json", out settings))
            {
                settings = new Settings
                {
                    MqttWiFi = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>(" ", " ")
                    }
                };
            }

            _server = new SimpleServer(settings.MaximumConnections ?? int.MaxValue);
            WiFiNames = new ObservableCollection<string>();
            HostAddress = new ObservableCollection<string>();
            Messages = new ObservableCollection<MessageList>();

            _timer.Tick += (a, e) =>
            {
                lock (_messages) if (_messages.Any())
                {
                    foreach (var item in _messages)
                    {
                        var message = new MessageList
                        {
                            State = item.Result,
                            Sequence = item.Sequence,
                            DateTime = item.DateTime,
                            Data = item.Content,
                            Address = $"{item.Client.Address}:{item.Client.Port}",
                            CompDate = DateTime.Now
                        };

                        Messages.Insert(0, message);

                        if (item.Content.Trim().EndsWith(GlobalData.SwitchKeyword))
                            GlobalData.ModularList[0].IsToggled = !GlobalData.ModularList[0].IsToggled;

                        if (GlobalData.HistoryOpera.Messages.ToList().Count == 0)
                            GlobalData.HistoryOpera.AddRecord(message);
                        else
                        {
                            if (message.DateTime.ConvertDateTime(DateTimeType.DateTime)
                                    .CompareTo(GlobalData.HistoryOpera.Messages.ToList()[0].DateTime
                                        .ConvertDateTime(DateTimeType.DateTime)) > 0)
                            {
                                GlobalData.HistoryOpera.AddRecord(message);
                            }
                        }
                        Common.GlobalData.SetHistoryMessage();

                        if (AutoCopy) message.Data.WriteClipboard();
                        if (AutoOpen) message.Data.OpenLink();
                    }

                    _messages.Clear();
                }
            };

            _server.Messaged += (a, e) =>
            {
                Messages.Insert(0, new MessageList
                {
                    State = e.Message,
                    Sequence = Convert.ToInt64(e.DateTime.ToString("yyMMddHHmmss") + "9999"),
                    DateTime = e.DateTime.ToString("o"),
                    Data = e.Message,
                    Address = $"{e.Client.IPAddress}:{e.Client.Port}",
                    CompDate = DateTime.Now
                });
            };
            _server.Received += (a, e) =>
            {
                if (Keyboard)
                    GlobalData.Keyboard.Add(e.Length, e.Data);

                var val = new ReceiveData(e.Client, e.Data, GlobalData.Code, AddDateTime);
                GlobalData.LogRecord.Messages.Insert(0, val);

                lock (_messages) _messages.Add(val);

                Common.GlobalData.SetLog();
            };
            _server.Messaged += (a, e) =>
            {
                HandyControl.Controls.MessageBox.Show(e.Message, LangProvider.Office);
            };

            foreach (var item in settings.MqttWiFi)
            {
                WiFiNames.Add(item.Key);
                if (item.Key.Equals(WiFiNames.FirstOrDefault(), StringComparison.OrdinalIgnoreCase))
                    WiFiPassword = item.Value;
            }

            WiFiName = WiFiNames.FirstOrDefault();

            ServerHostAddress = settings.HostAddress;
            ServerHostPort = settings.HostPort;

            AutoCopy = settings.AutoCopy.GetValueOrDefault();
            AutoOpen = settings.AutoOpen.GetValueOrDefault();
            AutoMail = settings.AutoMail.GetValueOrDefault();
            Keyboard = settings.Keyboard.GetValueOrDefault();
            AddDateTime = settings.AddDateTime.GetValueOrDefault();
            Connections = settings.MaximumConnections.GetValueOrDefault();

            foreach (var item in NetAddress.GetIpAddress())
                HostAddress.Add(item);

            var image = GlobalData.ModularList[0].ImagePath;
            SettingImage = string.IsNullOrWhiteSpace(GlobalData.ModularList[0].ImagePath)
                ? ToolBarFactory.Settingimage
                : new BitmapImage(new Uri(image));

            Common.GlobalData.LoadLog();
            Common.GlobalData.LoadHistoryMessage();
        }
        public RelayCommand<object> WiFiChangedCommand => new RelayCommand<object>(parameter =>
        {
            var comboBox = (ComboBox)parameter;
            var value = comboBox.SelectedItem;
            if (value == null) return;

            Settings settings;
            if (!GlobalSetting.ReadJsonData("Setting.json", out settings))
            {
                settings = new Settings
                {
                    MqttWiFi = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>(" ", " ")
                    }
                };
            }

            foreach (var item in settings.MqttWiFi)
            {
                if (item.Key.Equals(value.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    WiFiPassword = item.Value;
            }
        });
        public RelayCommand OpenSettingCommand => new RelayCommand(() =>
        {
            SettingIsOpen = true;
        });
        public RelayCommand OpenConnectCommand => new RelayCommand(() =>
        {
            _timer.Start();

            if (_server.Start(new NetworkPort(ServerHostAddress, ServerHostPort)))
                Connected = true;
            else
                Growl.Error($"服务连接失败");
        }, () => !Connected);
        public RelayCommand CloseConnectCommand => new RelayCommand(() =>
        {
            _timer.Stop();

            _server.Stop();

            Connected = false;

            Growl.Info("服务已经断开连接");
        }, () => Connected);
    }
}
