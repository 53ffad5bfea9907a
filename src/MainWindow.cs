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
    using ScanToolkit.Config;
    using ScanToolkit.Config.Entity;
    using ScanToolkit.Config.Single;
    using ScanToolkit.Helper;
    using ScanToolkit.Helper.Upgrade;
    using ScanToolkit.ViewModel;
    using ScanToolkit.ViewModel.DialogContent;
    using ScanToolkit.ViewModel.Modular;
    using ScanToolkit.Views;
    using ScanToolkit.Views.Modular;
    using DialogView = ScanToolkit.Views.DialogView;

    /// <summary>
    ///     主界面[主窗体]
    /// </summary>
    public partial class MainWindow : HandyControl.Controls.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Upgrade();
            Switchmode(GConfig.Instance.Setting.WorkMode);
            GConfig.Instance.StartAtRestart = false;
            var targetScreen = GConfig.Instance.Setting.TargetScreen;
            var screen = ScreenEntity.MatchScreenByNo(targetScreen);
            if (screen != null)
            {
                screen.TransformToVirtual(true, out var topLeftPhy, out _);

                Left = topLeftPhy.X;
                Top = topLeftPhy.Y;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            Messenger.Default.Send("", MsgToken.StartProgram);
            GConfig.Instance.SoftwareRunStatus = SoftwareRunStatus.Active;
            MemoryCleaner.CleanMemory();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!GConfig.Instance.StartAtRestart)
            {
                var result = NoticeCenter.ShowDialog(new DialogView
                {
                    Message = $"{Messages.POSITIVE_CLOSE_EXIT}?",
                    Buttons = new[]
                    {
                        DMButton.YES,
                        DMButton.NO
                    }
                });
                e.Cancel = DialogResult.OK != result &&
                           DialogResult.Yes != result;
            }

            if (!e.Cancel)
            {
                var config = GConfig.Instance;
                config.SoftwareRunStatus = SoftwareRunStatus.Quit;
                config.Setting.ControlPortStatus = config.ListenPort;
                config.Setting.ScanOnStatus = false;
                AppConfig.SaveEntity();
                App.Current.Shutdown();
            }
        }

        private void Switchmode(WorkingMode mode)
        {
            if (mode == WorkingMode.Simple)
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
            else if (mode == WorkingMode.MultipleRegion)
            {
                ControlMain.Content = new MultipleRegionView(); 
            }
            else if (mode == WorkingMode.WirelessRegion)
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
            if (GConfig.Instance.Setting.IsUpgrade)
            {
                var updater = new Updater
                {
                    UpdateJsonAddress = GConfig.Instance.Setting.UpgradeUrl,
                    CurrentVersion = Version.Parse(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)
                        .ProductVersion),
                    IncludePreReleaseVersion = GConfig.Instance.Setting.IsIncludePreReleaseVersionUpgrade,
                    MajorVersionOnly = GConfig.Instance.Setting.IsMajorVersionUpgrade,
                    Algorithm = SHAAlgorithm.Sha1
                };
                updater.UpdateChecked += (s, args) =>
                {
                    if (updater.LatestVersion == null ||
                        updater.LatestVersion.Version <=
                        updater.CurrentVersion)
                    {
                        return;
                    }

                    var result = NoticeCenter.ShowDialog($"{Messages.POSITIVE_POLLING_NEW_VERSION}:{updater.LatestVersion.Version},\n" +
                                                         $"{Messages.POSITIVE_DOWNLOAD_AND_UPGRADES}？",
                        $"{GConfig.Instance.Setting.SoftwareName} {Messages.UPGRADE}");

                    if (DialogResult.OK != result &&
                        DialogResult.Yes != result)
                    {
                        return;
                    }

                    updater.DownloadUpdate();
                };
                updater.UpdateDownloaded += (s, argss) => { updater.InstallUpdate(); };
                updater.CheckForUpdate();
            }
        }
    }
}
