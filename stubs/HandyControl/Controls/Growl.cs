// Stand-in for the HandyControl library, which is not served here.

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    /// <summary>
    /// Short notices that show without stopping the program: each message appears in a small
    /// window at the top right of the screen, stacked under the earlier ones, and closes on a click
    /// or after a few seconds. Callable from any thread.
    /// </summary>
    public static class Growl
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(6);
        private const double NoticeWidth = 320;
        private const double Gap = 8;

        // Touched on the UI thread only.
        private static readonly List<System.Windows.Window> Open = new List<System.Windows.Window>();

        /// <summary>Shows an error notice.</summary>
        public static void Error(string message) => Error(message, null);

        /// <summary>
        /// Shows an error notice. <paramref name="token"/> names the notice area in the real
        /// library; this stand-in has one area (the screen's top right) and accepts any token.
        /// </summary>
        public static void Error(string message, string token)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                System.Diagnostics.Trace.WriteLine("Growl.Error: " + message);
                return;
            }

            if (dispatcher.CheckAccess())
            {
                Show(message);
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => Show(message)));
            }
        }

        private static void Show(string message)
        {
            var background = Application.Current.TryFindResource("DangerBrush") as Brush
                             ?? new SolidColorBrush(Color.FromRgb(0xDB, 0x33, 0x40));
            var foreground = Application.Current.TryFindResource("TextIconBrush") as Brush ?? Brushes.White;

            var notice = new System.Windows.Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Width = NoticeWidth,
                SizeToContent = SizeToContent.Height,
                Background = background,
                Content = new TextBlock
                {
                    Text = message ?? string.Empty,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = foreground,
                    Margin = new Thickness(12, 10, 12, 10),
                },
            };

            var timer = new DispatcherTimer { Interval = ShowTime };
            timer.Tick += (s, e) => notice.Close();
            notice.MouseLeftButtonUp += (s, e) => notice.Close();
            notice.SizeChanged += (s, e) => Arrange();
            notice.Closed += (s, e) =>
            {
                timer.Stop();
                Open.Remove(notice);
                Arrange();
            };

            Open.Add(notice);
            var area = SystemParameters.WorkArea;
            notice.Left = area.Right - NoticeWidth - Gap;
            notice.Top = area.Top + Gap;
            notice.Show();
            Arrange();
            timer.Start();
        }

        /// <summary>Stacks the open notices downwards from the top right, oldest first.</summary>
        private static void Arrange()
        {
            var area = SystemParameters.WorkArea;
            var top = area.Top + Gap;
            foreach (var notice in Open)
            {
                notice.Left = area.Right - NoticeWidth - Gap;
                notice.Top = top;
                top += notice.ActualHeight + Gap;
            }
        }
    }
}
