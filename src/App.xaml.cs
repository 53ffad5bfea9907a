/*
 * Starts and stops the WPF application. The constructor turns on multicore JIT profiling into a
 * Cache folder. OnStartup hooks the three unhandled-exception sources and asks InstanceManager
 * whether this copy may run; it then either raises an already running copy and shuts down, or
 * loads instance state and applies the language and skin settings. Settings passes straight
 * through to InstanceManager.Settings, so both classes share one configuration object. OnExit
 * hands back to InstanceManager to save settings and release the single-instance mutex.
 */
using GalaSoft.MvvmLight.Threading;
using HandyControl.Tools;
using NetumModule;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ScanToolkit
{
    public partial class App : Application
    {
        public static ApplicationConfig Settings { get => InstanceManager.Settings; set => InstanceManager.Settings = value; }

        public App()
        {
            var cachePath = System.AppDomain.CurrentDomain.BaseDirectory + "Cache";
            if (!Directory.Exists(cachePath)) Directory.CreateDirectory(cachePath);
            // Records JIT activity into the Cache folder under the base directory, so later starts
            // can use the recorded "Profile" to compile methods on background threads. The folder
            // must exist before SetProfileRoot, which is why it is created just above.
            ProfileOptimization.SetProfileRoot(cachePath);
            ProfileOptimization.StartProfile("Profile");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            EventManager.RegisterClassHandler(typeof(ItemsControl), Selector.SelectionChangedEvent,
                new SelectionChangedEventHandler(CanSelectionChanged), true);
            // CheckInstance returns false only when another copy already holds the mutex and no
            // multi-instance flag was given.
            if (!InstanceManager.CheckInstance(e.Args))
            {
                var current = Process.GetCurrentProcess();
                // Brings the first other process with the same name to the front. Its
                // MainWindowHandle may be zero if that copy has no window yet.
                foreach (var process in Process.GetProcessesByName(current.ProcessName))
                {
                    if (process.Id != current.Id)
                    {
                        Win32Helper.SetForegroundWindow(process.MainWindowHandle);
                        break;
                    }
                }
                // Cancelling every navigation keeps this duplicate copy from navigating anywhere
                // while Shutdown runs, and the return skips all setup below.
                Navigating += (sender, args) => args.Cancel = true;
                Shutdown();
                return;
            }

            // Captures the UI dispatcher for MvvmLight. It has to run here on the UI thread,
            // before any code uses DispatcherHelper.
            DispatcherHelper.Initialize();
            var splashScreen = new SplashScreen("Resources/Images/Cover.png");
            // Passing true closes the splash screen automatically once the application has loaded.
            splashScreen.Show(true);
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            // LoadInstance resolves paths and loads the settings, so the Settings reads below
            // depend on it having run first.
            InstanceManager.LoadInstance();

            #region 加载设置

            // 语言
            if (Settings.Language == "auto")
            {
                // Example: an installed culture "zh-CN" becomes "zh-cn", and any name missing from
                // Settings.Languages falls back to "en".
                Settings.Language = CultureInfo.InstalledUICulture.Name.ToLower();
                if (!Settings.Languages.Contains(Settings.Language)) Settings.Language = "en";
            }

            ConfigHelper.Instance.SetLang(Settings.Language);
            ScanToolkit.Properties.Languages.LangProvider.Culture = new CultureInfo(Settings.Language);

            // 皮肤
            if (Settings.Skin != HandyControl.Data.SkinType.Default)
            {
                UpdateSkin(Settings.Skin);
            }

            ConfigHelper.Instance.SetWindowDefaultStyle(null);
            ConfigHelper.Instance.SetNavigationWindowDefaultStyle(null);

            #endregion 加载设置

            // Sets TLS 1.2 for the whole process, so later connections through ServicePointManager
            // use it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Saves settings and releases the mutex. SaveInstance does nothing if LoadInstance
            // never completed, as in a duplicate copy that shut down early.
            InstanceManager.SaveInstance();
        }

        internal void UpdateSkin(HandyControl.Data.SkinType skin)
        {
            // Relies on App.xaml declaring the skin dictionary first and the theme dictionary
            // second. Each is cleared and refilled with HandyControl's dictionary followed by the
            // app's own, so the app's keys win because later merged dictionaries take precedence.
            var skinDictionary = Resources.MergedDictionaries[0];
            skinDictionary.MergedDictionaries.Clear();
            skinDictionary.MergedDictionaries.Add(ResourceHelper.GetSkin(skin));
            skinDictionary.MergedDictionaries.Add(ResourceHelper.GetSkin(typeof(App).Assembly, "Resources/Themes", skin));

            var themeDictionary = Resources.MergedDictionaries[1];
            themeDictionary.MergedDictionaries.Clear();
            themeDictionary.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/HandyControl;component/Themes/Theme.xaml") });
            themeDictionary.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/ScanToolkit;component/Resources/Themes/Theme.xaml") });

            // Re-applies the main window's template so it picks up the swapped resources; nothing
            // happens before a main window exists.
            Current.MainWindow?.OnApplyTemplate();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            DebugHelper.WriteException(e.Exception, "App_DispatcherUnhandledException");
            // Marking it handled keeps the application running after the exception is logged.
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This event cannot stop the process from ending, so the handler only logs the
            // exception text.
            DebugHelper.WriteException(e.ExceptionObject.ToString(), "App_DispatcherUnhandledException");
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            DebugHelper.WriteException(e.Exception, "TaskScheduler_UnobservedTaskException");
            // Marking the exception observed keeps it from being escalated after it is logged.
            e.SetObserved();
        }

        private void CanSelectionChanged(object sender, SelectionChangedEventArgs e) { }
    }
}
