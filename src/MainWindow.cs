/*
 * Hosts the application's main window. At construction it sets the title, may start an online
 * update check, and fills the ControlMain content area with the view that matches the saved
 * working mode. After that, the content is swapped whenever a WorkingMode message arrives on the
 * SwitchWorking token through the MvvmLight messenger. The update check chains FSLib updater
 * events: a check that finds a newer version prompts the user, a confirmed prompt downloads, and a
 * finished download installs. Closing the window asks for confirmation and, only when confirmed,
 * saves all settings and shuts the application down.
 */
namespace ScanToolkit
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using FSLib.App.SimpleUpdater;
    using GalaSoft.MvvmLight.Messaging;
    using HandyControl.Controls;
    using HandyControl.Data;
    using HandyControl.Tools;
    using ScanToolkit.Common;
    using ScanToolkit.Common.Enums;
    using ScanToolkit.Data;
    using ScanToolkit.Properties.Languages;
    using ScanToolkit.ViewForms;
    using ScanToolkit.ViewForms.Modular;

    /// <summary>
    ///     主界面[主窗体]
    /// </summary>
    public partial class MainWindow : HandyControl.Controls.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = InstanceManager.Title;
            // Upgrade runs before the first view is chosen, but it only starts the check; the
            // prompt appears later from the UpdateChecked handler.
            Upgrade();
            Switchmode(App.Settings.WorkingMode);
            // The subscription is registered with this window as its recipient. A WorkingMode sent
            // elsewhere with this token reruns Switchmode and replaces the displayed view with a
            // new instance.
            Messenger.Default.Register<WorkingMode>(this, MessageToken.SwitchWorking, Switchmode);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var result = HandyControl.Controls.MessageBox.Show($"{LangProvider.Instance.Exit}?", InstanceManager.Name, MessageBoxButton.YesNo);
            // Only a Yes or OK answer lets the close go ahead. Any other result, such as No or
            // dismissing the box, sets Cancel and keeps the window open.
            e.Cancel = MessageBoxResult.OK != result &&
                       MessageBoxResult.Yes != result;

            if (!e.Cancel)
            {
                SettingManager.SaveAllSettings();
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// Each call builds a new view instance, so a switch drops the control that held the
        /// previous view. A mode with no branch here leaves the current content as it is.
        /// </summary>
        private void Switchmode(WorkingMode mode)
        {
            if (mode == WorkingMode.None)
            {
                ControlMain.Content = new MainWindowContent();
            }
            else if (mode == WorkingMode.Client)
            {
                ControlMain.Content = new SimpleClientView(); 
            }
            else if (mode == WorkingMode.Server)
            {
                ControlMain.Content = new SimpleServerView(); 
            }
            else if (mode == WorkingMode.Receive)
            {
                ControlMain.Content = new ReceiveClientView(); 
            }
            else if (mode == WorkingMode.Multiple)
            {
                ControlMain.Content = new MultipleRegionView(); 
            }
            else if (mode == WorkingMode.Wireless)
            {
                ControlMain.Content = new WirelessRegionView(); 
            }
            else if (mode == WorkingMode.MQTTClient)
            {
                ControlMain.Content = new MQTTClientView(); 
            }
            else if (mode == WorkingMode.Cat1Client)
            {
                ControlMain.Content = new Cat1ClientView(); 
            }
        }

        /// <summary>
        ///     在线更新
        /// </summary>
        private void Upgrade()
        {
            if (App.Settings.IsUpgrade)
            {
                var updater = new Updater
                {
                    UpdateJsonAddress = App.Settings.UpgradeUrl,
                    CurrentVersion = Version.Parse(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)
                        .ProductVersion),
                    IncludePreReleaseVersion = App.Settings.IsIncludePreReleaseVersionUpgrade,
                    MajorVersionOnly = App.Settings.IsMajorVersionUpgrade,
                    Algorithm = SHAAlgorithm.Sha1
                };
                // Both handlers are attached before CheckForUpdate is called, so the events raised
                // by the check and the download are caught.
                updater.UpdateChecked += (s, args) =>
                {
                    // Example: with current 1.4.2 and latest 1.5.0 the user is prompted; when the
                    // latest is 1.4.2 or no version is found, the handler returns silently.
                    if (updater.LatestVersion == null ||
                        updater.LatestVersion.Version <=
                        updater.CurrentVersion)
                    {
                        return;
                    }

                    var result = HandyControl.Controls.MessageBox.Show($"{LangProvider.Instance.Update}:{updater.LatestVersion.Version}？",
                        $"{InstanceManager.Name} {LangProvider.Instance.Update}", MessageBoxButton.YesNo);

                    if (MessageBoxResult.OK != result &&
                        MessageBoxResult.Yes != result)
                    {
                        return;
                    }

                    updater.DownloadUpdate();
                };
                updater.UpdateDownloaded += (s, args) => { updater.InstallUpdate(); };
                updater.CheckForUpdate();
            }
        }
    }
}
