using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace NetumModule
{
    public static class HelpersOptions
    {
        /// <summary>
        /// 打开网址用的浏览器；为空时用系统默认程序。
        /// </summary>
        public static string BrowserPath { get; set; }
    }

    public static class URLHelpers
    {
        private static readonly Regex UrlRegex = new Regex(@"^(https?|ftp)://[^\s/$.?#][^\s]*$", RegexOptions.IgnoreCase);

        public static string URLEncode(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : Uri.EscapeDataString(text);
        }

        /// <summary>
        /// useRegex 为 true 时只认 http/https/ftp 网址；否则任何非文件的绝对 URI。
        /// </summary>
        public static bool IsValidURL(string url, bool useRegex)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            url = url.Trim();
            if (useRegex) return UrlRegex.IsMatch(url);
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !uri.IsFile;
        }

        /// <summary>
        /// file: 网址。
        /// </summary>
        public static bool IsFileURL(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            url = url.Trim();
            return url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile;
        }

        public static void OpenURL(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            url = url.Trim();
            try
            {
                string browser = HelpersOptions.BrowserPath;
                if (!string.IsNullOrEmpty(browser) && File.Exists(browser))
                    Process.Start(browser, "\"" + url + "\"");
                else
                    Process.Start(url);
                DebugHelper.WriteLine("URL opened: " + url);
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "OpenURL failed: " + url);
            }
        }
    }

    public static class ClipboardHelpers
    {
        /// <summary>
        /// 复制文本到剪贴板；剪贴板需要 STA 线程，非 STA 时另开一个。
        /// </summary>
        public static bool CopyText(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            bool result = false;
            void Copy()
            {
                try
                {
                    Clipboard.SetDataObject(text, true, 5, 100);
                    result = true;
                }
                catch (Exception e)
                {
                    DebugHelper.WriteException(e, "Clipboard copy failed");
                }
            }
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                Copy();
            }
            else
            {
                Thread thread = new Thread(Copy) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
            return result;
        }
    }

    public static class RegexHelper
    {
        /// <summary>
        /// 是否含有汉字。
        /// </summary>
        public static bool hasChinese(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, "[\u4e00-\u9fa5]");
        }
    }
}
