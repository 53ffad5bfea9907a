using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using NetumModule;
using QRCoder;
using ScanToolkit.Models;
using static System.Net.Mime.MediaTypeNames;
using HandyControl.Expression.Media;
using System.Windows.Controls;

namespace ScanToolkit.ViewModel.Modular
{
    /// <summary>
    /// 无线区域扫描视图模型
    /// </summary>
    public partial class WirelessRegionViewModel : ViewModelBase
    {
        /// <summary>
        /// 消息列表
        /// </summary>
        readonly List<ReceiveData> messages = [];
        /// <summary>
        /// 连接状态
        /// </summary>
        readonly DispatcherTimer connectTimer = new();


        /// <summary>
        /// 客户端套接字
        /// </summary>
        SimpleClient client;

        /// <summary>
        /// 条码设置显示
        /// </summary>
        bool settingIsOpen;
        /// <summary>
        /// Set raises PropertyChanged only when the value differs, so rebinding the same state does
        /// not refresh the settings panel.
        /// </summary>
        public bool SettingIsOpen
        {
            get
            {
                return settingIsOpen;
            }

            set => Set(ref settingIsOpen, value);
        }

        bool Enabled;
        /// <summary>
        /// WiFi名称
        /// </summary>
        public string WiFiName { get; set; }
        /// <summary>
        /// WiFi密码
        /// </summary>
        public string WiFiPassword { get; set; }
        /// <summary>
        /// 主机地址
        /// </summary>
        public string ClientHostAddress { get; set; }
        /// <summary>
        /// 主机端口
        /// </summary>
        public int ClientHostPort { get; set; }
        /// <summary>
        /// 扫码自动复制
        /// </summary>
        public bool AutoCopy { get; set; }
        /// <summary>
        /// 自动打开连接
        /// </summary>
        public bool AutoOpen { get; set; }
        /// <summary>
        /// 扫码发送邮件
        /// </summary>
        public bool AutoMail { get; set; }
        /// <summary>
        /// 扫码后模拟按键
        /// </summary>
        public bool Keyboard { get; set; }
        /// <summary>
        /// 在前面增加时间
        /// </summary>
        public bool AddDateTime { get; set; }

        /// <summary>
        /// 是否已经连接
        /// </summary>
        bool _connected;
        /// <summary>
        /// Set notifies only on a real change, so views bound to connection state redraw once per
        /// transition.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }
            set => Set(ref _connected, value);
        }
        /// <summary>
        /// 消息条目
        /// </summary>
        ObservableCollection<MessageData> _messages;
        /// <summary>
        /// Assigning a new collection notifies bindings, while adding items is reported by the
        /// ObservableCollection itself.
        /// </summary>
        public ObservableCollection<MessageData> Messages
        {
            get
            {
                return _messages;
            }
            set => Set(ref _messages, value);
        }

        /// <summary>
        /// 设置二维码
        /// </summary>
        ImageSource _settingImage;
        /// <summary>
        /// Replacing the image notifies the view, so the QR code updates without reopening the
        /// panel.
        /// </summary>
        public ImageSource SettingImage
        {
            get
            {
                return _settingImage;
            }
            set => Set(ref _settingImage, value);
        }
        /// <summary>
        /// 打开网络设置
        /// </summary>
        public RelayCommand OpenSettingCommand => new(() =>
        {
            netConfig();
        });
        /// <summary>
        /// 打开连接
        /// </summary>
        public RelayCommand OpenConnectCommand => new(() =>
        {
            // The property builds a new command on each read, so every binding holds its own
            // instance.
            Connect();
        }, () =>
        {
            // Connecting is allowed only while the main serial port is closed, and a null port
            // counts as closed.
            return !(App.MainViewModel.SerialPortService.serialPort?.IsOpen ?? false);
        });
        /// <summary>
        /// 关闭连接
        /// </summary>
        public RelayCommand CloseConnectCommand => new(() =>
        {
            Disconnect();
        }, () =>
        {
            // Closing is allowed while the wireless connection is open.
            return Connected;
        });
    }
}
