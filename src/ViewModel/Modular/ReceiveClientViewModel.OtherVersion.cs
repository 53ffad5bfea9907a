using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using HandyControl.Controls;
using HandyControl.Properties.Langs;
using NetumModule;
using ScanToolkit.Models;
using ScanToolkit.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace ScanToolkit.ViewModel.Modular
{
    public class ReceiveClientViewModel : ViewModelBase
    {
        private readonly List<byte[]> _messages;
        private readonly DispatcherTimer _timer;
        private readonly ReceiveClient _receive;
        private bool _settingIsOpen;
        private ObservableCollection<int> _comPorts;
        private ObservableCollection<int> _baudRates;
        private bool _connected;
        private ObservableCollection<MessageData> _messageList;

        public bool SettingIsOpen { set => Set(ref _settingIsOpen, value); get => _settingIsOpen; }
        public int ComPort { set; get; }
        public int BaudRate { set; get; }
        public bool AutoCopy { set; get; }
        public bool AutoOpen { set; get; }
        public bool AutoMail { set; get; }
        public bool Keyboard { set; get; }
        public bool AddDateTime { set; get; }
        public ObservableCollection<int> ComPorts { set => Set(ref _comPorts, value); get => _comPorts; }
        public ObservableCollection<int> BaudRates { set => Set(ref _baudRates, value); get => _baudRates; }
        public bool Connected { set => Set(ref _connected, value); get => _connected; }
        public ObservableCollection<MessageData> Messages { set => Set(ref _messageList, value); get => _messageList; }

        public ReceiveClientViewModel()
        {
            _messages = new List<byte[]>();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _receive = new ReceiveClient();
            Messages = new ObservableCollection<MessageData>();
            ComPorts = new ObservableCollection<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            BaudRates = new ObservableCollection<int>
            {
                1000, 2000, 4000, 8000, 9600, 12000, 72000, 115200, 256000, 921600
            };

            _timer.Tick += (a, e) =>
            {
                lock (_messages) if (_messages.Any())
                {
                    foreach (var item in _messages)
                    {
                        var message = new MessageData
                        {
                            DateTime = DateTime.Now.ToString("o"),
                            Length = item.Length,
                            Message = item.FormatBytes(GlobalData.Code, AddDateTime)
                        };

                        Messages.Insert(0, message);

                        if (item.FormatBytes(Encoding.Default).Trim().EndsWith(GlobalData.SwitchKeyword))
                            GlobalData.ModularList[1].IsToggled = !GlobalData.ModularList[1].IsToggled;

                        if (GlobalData.HistoryOpera.Messages.ToList().Count == 0)
                            GlobalData.HistoryOpera.AddRecord(new MessageList
                            {
                                State = true,
                                Sequence = Convert.ToInt64(
                                    DateTime.Parse(message.DateTime).ToString("yyMMddHHmmss") +
                                    GlobalData.LogRecord.Messages.Count),
                                DateTime = message.DateTime,
                                Data = message.Message,
                                Address = $"COM {ComPort} {BaudRate}",
                                CompDate = DateTime.Now
                            });
                        else
                        {
                            if (DateTime.Parse(message.DateTime).ConvertDateTime(DateTimeType.DateTime)
                                    .CompareTo(GlobalData.HistoryOpera.Messages.ToList()[0].DateTime
                                        .ConvertDateTime(DateTimeType.DateTime)) > 0)
                            {
                                GlobalData.HistoryOpera.AddRecord(new MessageList
                                {
                                    State = true,
                                    Sequence = Convert.ToInt64(
                                        DateTime.Parse(message.DateTime).ToString("yyMMddHHmmss") +
                                        GlobalData.LogRecord.Messages.Count),
                                    DateTime = message.DateTime,
                                    Data = message.Message,
                                    Address = $"COM {ComPort} {BaudRate}",
                                    CompDate = DateTime.Now
                                });
                            }
                        }
                        Common.GlobalData.SetHistoryMessage();

                        if (AutoCopy) message.Message.WriteClipboard();
                        if (AutoOpen) message.Message.OpenLink();
                    }

                    _messages.Clear();
                }
            };

            _receive.Received += (a, e) =>
            {
                if (Keyboard)
                {
                    var bytes = new byte[e.Data.Length];
                    e.Data.CopyTo(bytes, 0);

                    GlobalData.Keyboard.Add(bytes.Length, bytes);
                }

                var val = new byte[e.Data.Length];
                e.Data.CopyTo(val, 0);
                GlobalData.LogRecord.Messages.Insert(0, new ReceiveData(null, val, GlobalData.Code, AddDateTime));

                lock (_messages) _messages.Add(val);

                Common.GlobalData.SetLog();
            };

            _receive.Messaged += (a, e) =>
            {
                if ((e.Sender as ReceiveClient).Status == Status.Connect)
                    Growl.Error($"连接出错，请检查shell授权是否成功。");
                else
                    HandyControl.Controls.MessageBox.Show(e.Message, LangProvider.Office);
            };

            Settings settings;
            if (!GlobalSetting.ReadJsonData("Setting.json", out settings))
            {
                settings = new Settings
                {
                    ComPortBaudRate = new Tuple<int, int>(1, 9600)
                };
            }

            AutoCopy = settings.AutoCopy.GetValueOrDefault();
            AutoOpen = settings.AutoOpen.GetValueOrDefault();
            AutoMail = settings.AutoMail.GetValueOrDefault();
            Keyboard = settings.Keyboard.GetValueOrDefault();
            AddDateTime = settings.AddDateTime.GetValueOrDefault();

            ComPort = settings.ComPortBaudRate.Item1;
            BaudRate = settings.ComPortBaudRate.Item2;

            ComPorts = new ObservableCollection<int>(HidDevice.GetAliasSerialPorts()
                .OrderBy(x => x)
                .ToList());

            Common.GlobalData.LoadLog();
            Common.GlobalData.LoadHistoryMessage();
        }

        public RelayCommand OpenSettingCommand => new RelayCommand(() =>
        {
            SettingIsOpen = true;
        });
        public RelayCommand OpenConnectCommand => new RelayCommand(() =>
        {
            if (string.IsNullOrWhiteSpace(ComPort.ToString())) return;

            _timer.Start();

            if (_receive.Start(ComPort, BaudRate))
                Connected = true;
            else
                Growl.Error($"服务连接失败");
        }, () => Connected == false);
        public RelayCommand CloseConnectCommand => new RelayCommand(() =>
        {
            _timer.Stop();

            _receive.Stop();

            Connected = false;

            Growl.Info("服务已经断开连接");
        }, () => Connected);
    }
}
