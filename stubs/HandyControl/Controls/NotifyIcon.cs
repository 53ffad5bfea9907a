// Stand-in for the HandyControl library, which is not served here.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using HandyControl.Data;

namespace HandyControl.Controls
{
    /// <summary>
    /// A tray icon (a System.Windows.Forms.NotifyIcon inside) declared as an element. It shows in
    /// the tray while <see cref="UIElement.Visibility"/> is Visible, with <see cref="Text"/> as its
    /// tooltip and the program's own icon; right-click opens the element's ContextMenu, double-click
    /// brings the main window forward. An icon with a <see cref="Token"/> is registered under it, so
    /// <see cref="ShowBalloonTip(string, string, NotifyIconInfoType, string)"/> can reach it from
    /// anywhere. The tray icon is removed when the dispatcher shuts down.
    /// </summary>
    public class NotifyIcon : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(NotifyIcon), new PropertyMetadata(string.Empty, OnTextChanged));

        public static readonly DependencyProperty TokenProperty = DependencyProperty.Register(
            nameof(Token), typeof(string), typeof(NotifyIcon), new PropertyMetadata(null, OnTokenChanged));

        // The shell refuses tooltips longer than this.
        private const int MaxTextLength = 63;
        private const int BalloonTimeout = 3000;

        private static readonly Dictionary<string, NotifyIcon> Registered = new Dictionary<string, NotifyIcon>();

        private System.Windows.Forms.NotifyIcon _trayIcon;

        public NotifyIcon()
        {
            _trayIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = GetProgramIcon(),
                Visible = Visibility == Visibility.Visible,
            };
            _trayIcon.MouseUp += TrayIcon_MouseUp;
            _trayIcon.MouseDoubleClick += TrayIcon_MouseDoubleClick;
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        /// <summary>The tray icon's tooltip (cut to 63 characters).</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>The name <see cref="ShowBalloonTip(string, string, NotifyIconInfoType, string)"/> finds this icon by.</summary>
        public string Token
        {
            get => (string)GetValue(TokenProperty);
            set => SetValue(TokenProperty, value);
        }

        /// <summary>
        /// Shows a balloon on the tray icon registered under <paramref name="token"/>. Callable from
        /// any thread; does nothing when no icon has that token.
        /// </summary>
        public static void ShowBalloonTip(string title, string content, NotifyIconInfoType infoType, string token)
        {
            if (token == null)
            {
                return;
            }

            NotifyIcon icon;
            lock (Registered)
            {
                Registered.TryGetValue(token, out icon);
            }

            if (icon == null)
            {
                return;
            }

            if (icon.Dispatcher.CheckAccess())
            {
                icon.ShowBalloon(title, content, infoType);
            }
            else
            {
                icon.Dispatcher.BeginInvoke(new Action(() => icon.ShowBalloon(title, content, infoType)));
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty && _trayIcon != null)
            {
                _trayIcon.Visible = (Visibility)e.NewValue == Visibility.Visible;
            }
        }

        private void ShowBalloon(string title, string content, NotifyIconInfoType infoType)
        {
            if (_trayIcon == null || !_trayIcon.Visible)
            {
                return;
            }

            // The balloon refuses an empty text.
            var text = string.IsNullOrEmpty(content) ? " " : content;
            _trayIcon.ShowBalloonTip(BalloonTimeout, title ?? string.Empty, text, ToToolTipIcon(infoType));
        }

        private static System.Windows.Forms.ToolTipIcon ToToolTipIcon(NotifyIconInfoType infoType)
        {
            switch (infoType)
            {
                case NotifyIconInfoType.Info:
                    return System.Windows.Forms.ToolTipIcon.Info;
                case NotifyIconInfoType.Warning:
                    return System.Windows.Forms.ToolTipIcon.Warning;
                case NotifyIconInfoType.Error:
                    return System.Windows.Forms.ToolTipIcon.Error;
                default:
                    return System.Windows.Forms.ToolTipIcon.None;
            }
        }

        private static System.Drawing.Icon GetProgramIcon()
        {
            try
            {
                var path = Assembly.GetEntryAssembly()?.Location;
                if (string.IsNullOrEmpty(path))
                {
                    path = Process.GetCurrentProcess().MainModule?.FileName;
                }

                if (!string.IsNullOrEmpty(path))
                {
                    var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
                    if (icon != null)
                    {
                        return icon;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NotifyIcon: the program's icon could not be read: " + ex.Message);
            }

            return System.Drawing.SystemIcons.Application;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (NotifyIcon)d;
            if (icon._trayIcon == null)
            {
                return;
            }

            var text = (string)e.NewValue ?? string.Empty;
            icon._trayIcon.Text = text.Length > MaxTextLength ? text.Substring(0, MaxTextLength) : text;
        }

        private static void OnTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (NotifyIcon)d;
            lock (Registered)
            {
                if (e.OldValue is string oldToken && Registered.TryGetValue(oldToken, out var old) && old == icon)
                {
                    Registered.Remove(oldToken);
                }

                if (e.NewValue is string newToken && icon._trayIcon != null)
                {
                    Registered[newToken] = icon;
                }
            }
        }

        private void TrayIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right || ContextMenu == null)
            {
                return;
            }

            var menu = ContextMenu;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;

            // A menu opened from the tray closes on a click elsewhere only when its window is in
            // the foreground.
            if (PresentationSource.FromVisual(menu) is HwndSource source)
            {
                SetForegroundWindow(source.Handle);
            }
        }

        private void TrayIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var window = Application.Current?.MainWindow;
            if (e.Button != System.Windows.Forms.MouseButtons.Left || window == null)
            {
                return;
            }

            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            window.Activate();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
            lock (Registered)
            {
                if (Token != null && Registered.TryGetValue(Token, out var registered) && registered == this)
                {
                    Registered.Remove(Token);
                }
            }

            if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
                _trayIcon = null;
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
