/*
 * Runs a wireless receiving page. The Wi-Fi name, password, host address and port from
 * App.Settings are encoded as AT-style commands in a QR code, and a SimpleClient TCP connection is
 * opened to that host and port. Socket callbacks queue received payloads in a lock-guarded list. A
 * 100 ms DispatcherTimer takes one entry per tick on the UI thread and shows it in Messages;
 * depending on the auto-copy, auto-open, auto-mail and keyboard switches, it also copies the text,
 * opens it as a URL, hands it to a mail program or types it. The open and close commands toggle
 * one flag that decides which of them can run.
 */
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
using System.Linq.Expressions;
using System.Text;
using System.Windows.Forms;
using System.Windows.Media;

namespace ScanToolkit.ViewModel.Modular;

public class WirelessRegionViewModel : ViewModelBase
{
    /// <summary>
    /// Created and started in the constructor and never stopped here. Each tick handles at most one
    /// queued payload.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer dispatcherTimer;
    /// <summary>
    /// Shared between the receive callback, which appends, and the timer tick, which removes from
    /// the front. Both lock on the list itself.
    /// </summary>
    private readonly List<ReceiveData> datas = new();
    /// <summary>
    /// Replaced with a new client by each open command and null before the first one.
    /// </summary>
    private SimpleClient simpleClient;
    private ObservableCollection<MessageData> messages = new();
    private bool settingIsOpen;
    /// <summary>
    /// True between the open and close commands. The commands' can-execute checks read it, so only
    /// one of open and close is enabled at a time.
    /// </summary>
    private bool Enabled;
    private bool connected;
    private ImageSource settingImage;

    /// <summary>
    /// The timer starts at once through IsEnabled. The QR code is built here so the image matches
    /// the stored settings before any field is edited.
    /// </summary>
    public WirelessRegionViewModel()
    {
        dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
        dispatcherTimer.Tick += DispatcherTimer_Tick;
        dispatcherTimer.IsEnabled = true;
        CreateConfigureQRCode();
    }

    #region 配置属性

    /// <summary>
    /// 是否打开设置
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
    /// Wi-Fi名称
    /// </summary>
    public string WiFiName
    {
        get => App.Settings.WiFiName;
        set
        {
            // The setting is written straight to App.Settings; the view model keeps no copy.
            // Changing any of the four values in the QR code (name, password, address, port)
            // rebuilds the image.
            App.Settings.WiFiName = value;
            RaisePropertyChanged(() => WiFiName);
            CreateConfigureQRCode();
        }
    }

    /// <summary>
    /// Wi-Fi密码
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
    /// 客户端主机地址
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
    /// 客户端主机端口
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
    /// 自动复制开关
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
    /// 自动打开开关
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
    /// 自动邮件开关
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
    /// 键盘开关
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
    /// 是否添加时间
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

    #endregion

    /// <summary>
    /// 是否连接成功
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
    /// 消息列表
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
    /// 二维码图片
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
    /// 打开设置
    /// </summary>
    public RelayCommand OpenSettingCommand => new(OpenSettingMethod, CanOpenConnectMethod);

    /// <summary>
    /// 打开设置方法
    /// </summary>
    private void OpenSettingMethod()
    {
        // This command shares CanOpenConnectMethod, so settings can only be opened while the
        // client is not enabled.
        SettingIsOpen = true;
    }

    /// <summary>
    /// 创建配置二维码
    /// </summary>
    private void CreateConfigureQRCode()
    {
        StringBuilder sb = new();
        // With port 9000, name Lab, password pw and address pc1, the text becomes
        // "AT+SOCK=TCPS,9000;AT+LAP=Lab,pw,pc1". Values are inserted as they stand.
        sb.AppendFormat("AT+SOCK=TCPS,{0}", ClientHostPort);
        sb.Append(";");
        sb.AppendFormat("AT+LAP={0},{1},{2}", WiFiName, WiFiPassword, ClientHostAddress);
        // Encoded with module size 5, black on white, at the lowest error-correction level, L.
        SettingImage = XamlQRCodeHelper.GetQRCode(sb.ToString(), 5, "#000000", "#FFFFFF",
                                                  QRCodeGenerator.ECCLevel.L);
    }

    /// <summary>
    /// 打开连接服务
    /// </summary>
    public RelayCommand OpenConnectCommand => new(OpenConnectMethod, CanOpenConnectMethod);

    /// <summary>
    /// 打开连接服务方法
    /// </summary>
    private void OpenConnectMethod()
    {
        simpleClient = new SimpleClient(App.Settings.ClientHostAddress, App.Settings.ClientHostPort);

        simpleClient.OnReconnectEvent += SimpleClient_OnReconnectEvent;
        simpleClient.OnConnectEvent += SimpleClient_OnConnectEvent;
        simpleClient.OnMessagedEvent += SimpleClient_OnMessagedEvent;
        simpleClient.OnReceivedEvent += SimpleClient_OnReceivedEvent;
        simpleClient.OnDisconnectEvent += SimpleClient_OnDisconnectEvent;

        // Reconnection is switched on before Connect; the close command switches it off again.
        simpleClient.IsReconnection = true;
        simpleClient.Connect();
        SettingIsOpen = false;
        // Enabled is set here whatever the connection outcome. Connected is changed only by the
        // connect and disconnect handlers and the close command.
        Enabled = true;
        Messages.Add(new MessageData(
                          LangProvider.Instance.SimpleClientActive,
                          MessageType.Info, ""));
    }

    /// <summary>
    /// 是否可执行打开连接服务方法
    /// </summary>
    private bool CanOpenConnectMethod()
    {
        return !Enabled;
    }

    /// <summary>
    /// 关闭连接服务
    /// </summary>
    public RelayCommand CloseConnectCommand => new(CloseConnectMethod, CanCloseConnectMethod);

    /// <summary>
    /// 关闭连接服务方法
    /// </summary>
    private void CloseConnectMethod()
    {
        // Handlers are removed before disconnecting, so events the client raises afterwards no
        // longer reach this view model. For that reason Connected is cleared directly below.
        simpleClient.OnReconnectEvent -= SimpleClient_OnReconnectEvent;
        simpleClient.OnConnectEvent -= SimpleClient_OnConnectEvent;
        simpleClient.OnMessagedEvent -= SimpleClient_OnMessagedEvent;
        simpleClient.OnReceivedEvent -= SimpleClient_OnReceivedEvent;
        simpleClient.OnDisconnectEvent -= SimpleClient_OnDisconnectEvent;

        simpleClient.IsReconnection = false;
        simpleClient.Disconnect();
        Enabled = false;
        Connected = false;
        Messages.Add(new MessageData(
                          LangProvider.Instance.SimpleClientDeActive,
                          MessageType.Info, ""));
    }

    /// <summary>
    /// 是否可执行关闭连接服务方法
    /// </summary>
    private bool CanCloseConnectMethod()
    {
        return Enabled;
    }

    //客户端重连成功
    private void SimpleClient_OnReconnectEvent(object sender, SocketMessagedEventArgs e)
    {
        DebugHelper.WriteLine(e.Message);
    }

    //连接成功事件
    private void SimpleClient_OnConnectEvent(object sender, SocketMessagedEventArgs e)
    {
        // Messages is bound to the view, so it is changed through the UI dispatcher. Invoke blocks
        // the calling thread until the add is done.
        DispatcherHelper.UIDispatcher.Invoke(() =>
        {
            Messages.Add(new MessageData(
                              LangProvider.Instance.SimpleClientConnect + "." +
                              (e.Socket != null && simpleClient != null && e.Socket.Connected
                                       ? e.Socket.RemoteEndPoint.ToString()
                                       : ""),
                              MessageType.Info, ""));
        });

        //信息,msg:连接成功.
        DebugHelper.WriteLine("{0}.{1}", e.Message,
                              e.Socket != null && e.Socket.Connected
                                      ? e.Socket.RemoteEndPoint.ToString()
                                      : "");
        // Copies the client's own state rather than assuming the connection holds.
        Connected = simpleClient.Connected;
    }

    //发生错误事件
    private void SimpleClient_OnMessagedEvent(object sender, ErrorMessagedEventArgs e)
    {
        DebugHelper.WriteException(e.Exception, e.Message);
        // Each error is logged with its exception and also shown as a toast in the main window.
        Growl.Error(e.Message, MessageToken.MainWindow);
    }

    //返回数据接口
    private void SimpleClient_OnReceivedEvent(object sender, SocketReceivedEventArgs e)
    {
        DebugHelper.WriteLine("{0}：{1}",
                              e.Socket != null && e.Socket.Connected
                                      ? ((System.Net.IPEndPoint)e.Socket.RemoteEndPoint).Address.ToString()
                                      : "Client",
                              Encoding.Default.GetString(e.Data));

        // Only payloads from a connected socket while a client exists are queued; others are
        // logged above and dropped. The host and the port, stored as text, come from the remote
        // IPEndPoint.
        if (e.Socket != null && simpleClient != null && e.Socket.Connected)
        {
            var host = ((System.Net.IPEndPoint)e.Socket.RemoteEndPoint).Address.ToString();
            var port = ((System.Net.IPEndPoint)e.Socket.RemoteEndPoint).Port.ToString();

            // This lock pairs with the one in the timer tick.
            lock (datas) datas.Add(new ReceiveData(host, port, e.Data));
        }
    }

    //disconnect接口
    private void SimpleClient_OnDisconnectEvent(object sender, SocketMessagedEventArgs e)
    {
        DispatcherHelper.UIDispatcher.Invoke(() =>
        {
            Messages.Add(new MessageData(
                              LangProvider.Instance.SimpleClientDisconnect + "." +
                              (e.Socket != null && simpleClient != null && e.Socket.Connected
                                       ? e.Socket.RemoteEndPoint.ToString()
                                       : ""),
                              MessageType.Info, ""));
        });

        //信息,msg:断开连接.
        DebugHelper.WriteLine("{0}.{1}", e.Message,
                              e.Socket != null && e.Socket.Connected
                                      ? e.Socket.RemoteEndPoint.ToString()
                                      : "");
        Connected = simpleClient.Connected;
    }

    /// <summary>
    /// Wraps each character that SendKeys treats as special in braces so it is typed literally.
    /// "a+b" becomes "a{+}b" and "{x}" becomes "{{}x{}}"; every other character is copied
    /// unchanged.
    /// </summary>
    private static string EscapeSendKeys(string text)
    {
        StringBuilder sb = new(text.Length);
        foreach (char c in text)
        {
            switch (c)
            {
                case '+':
                case '^':
                case '%':
                case '~':
                case '(':
                case ')':
                case '{':
                case '}':
                case '[':
                case ']':
                    sb.Append('{').Append(c).Append('}');
                    break;
                default:
                    sb.Append(c);
                    break;
            }
        }

        return sb.ToString();
    }

    private void DispatcherTimer_Tick(object sender, EventArgs e)
    {
        // The count is read without the lock. This is the only place items are removed, and ticks
        // run one at a time on the dispatcher thread, so a non-zero count still holds inside the
        // lock.
        if (datas.Count <= 0) return;
        ReceiveData data;
        lock (datas)
        {
            data = datas[0];
            datas.RemoveAt(0);
        }

        // Decoded with the system default encoding, as in the receive handler's log line.
        string text = Encoding.Default.GetString(data.Data, 0, data.Data.Length);
        Messages.Add(new MessageData(text, MessageType.Receive, data.Host + "-" + data.Port));
        // One message is added per tick, so removing the oldest entry keeps the list at no more
        // than 1000. At 100 ms per tick, a burst of 30 payloads takes about 3 seconds to drain.
        if (Messages.Count > 1000)
            Messages.RemoveAt(0);

        if (AutoCopy)
        {
            // Auto-copy also shows a tray balloon with the same text.
            ClipboardHelpers.CopyText(text);
            HandyControl.Controls.NotifyIcon.ShowBalloonTip("ScanToolkit", text, NotifyIconInfoType.None,
                                                            MessageToken.NotifyContent);
        }

        //判断是否需要进行用默认浏览器打开
        if (AutoOpen && URLHelpers.IsValidURL(text, true))
        {
            // Only text that URLHelpers.IsValidURL accepts is opened.
            URLHelpers.OpenURL(text);
        }

        if (AutoMail)
        {
            MailToHelper.OpenSendProgram(text);
        }

        if (Keyboard)
        {
            // Splits the bytes at carriage returns (0x0D), and each segment is typed and followed
            // by Enter. "AB\rCD" types AB, Enter, CD, Enter. Line feeds are not treated as
            // separators, and the line feed of a CR LF pair is not typed.
            List<byte> bytes = new();
            foreach (var b in data.Data)
            {
                if (b == 0x0D)
                {
                    // With AddDateTime, the local time as "yyyy-MM-dd HH:mm:ss-" is typed before
                    // every segment, even an empty one. So "A\r\r" types the stamp, A and Enter,
                    // then the stamp and Enter again.
                    if (AddDateTime)
                    {
                        InputHelpers.SendKeyPressText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                                                      '-');
                    }

                    string newText = Encoding.Default.GetString(bytes.ToArray());
                    // Segments that RegexHelper.hasChinese flags go through SendKeys as escaped
                    // text. All others are sent as raw bytes through SendKeyPressChars.
                    if (RegexHelper.hasChinese(newText))
                    {
                        SendKeys.SendWait(EscapeSendKeys(newText));
                    }
                    else
                    {
                        InputHelpers.SendKeyPressChars(bytes.ToArray());
                    }

                    InputHelpers.SendKeyPress(VirtualKeyCode.RETURN);
                    // Clears the pending bytes so the next segment starts empty.
                    bytes.Clear();
                }
                else if (b != 0x0A || bytes.Count > 0)
                {
                    bytes.Add(b);
                }
            }

            // Bytes after the last carriage return are typed the same way, so a payload with no
            // carriage return, such as "AB", still ends with Enter.
            if (bytes.Count > 0)
            {
                if (AddDateTime)
                {
                    InputHelpers.SendKeyPressText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '-');
                }

                string newText = Encoding.Default.GetString(bytes.ToArray());
                if (RegexHelper.hasChinese(newText))
                {
                    SendKeys.SendWait(EscapeSendKeys(newText));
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
