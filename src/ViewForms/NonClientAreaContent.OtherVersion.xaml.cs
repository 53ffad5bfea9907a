/*
 * Handles menu clicks for a Grid of window content. Choosing a language looks up a resource
 * dictionary named by the clicked element's Tag. It swaps that dictionary into the main window,
 * sets the HandyControl language culture and closes the language menu. The update item asks the
 * app's updater for a new release. A network error or a no-new result is reported through global
 * Growl notices; otherwise the user is asked to confirm before the installer is downloaded and
 * run.
 */
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Properties.Langs;
using HandyControl.Themes;
using HandyControl.Tools;
using ScanToolkit.Helpers;
using ScanToolkit.ViewModel;
using SimpleUpdater;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ScanToolkit.ViewForms
{
    public partial class NonClientAreaContent : Grid
    {
        public NonClientAreaContent()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
        private void MenuLanguage_Click(object sender, RoutedEventArgs e)
        {

        }
        private void Language_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds a language key that serves both as a resource-string name and as the
            // dictionary file name, so a Tag "en" loads Resources/Lang/en.xaml.
            var element = (FrameworkElement)sender;
            var preview = Lang.ResourceManager.GetString(element.Tag.ToString());
            var resource = ResourceHelper.GetResource<ResourceDictionary>("pack://application:,,,/ScanToolkit;component/Resources/Lang/" + element.Tag.ToString() + ".xaml");

            Dispatcher.Invoke(delegate
            {
                // Clearing first leaves only the chosen language dictionary merged into the main
                // window resources, instead of stacking it on earlier ones.
                Application.Current.MainWindow.Resources.MergedDictionaries.Clear();
                Application.Current.MainWindow.Resources.MergedDictionaries.Add(resource);
            });
            // zh-CN is chosen when the third character of the looked-up string has a code above
            // 1000; any lower code gives en-US.
            LangProvider.Culture = preview[2] > 1000 ? new System.Globalization.CultureInfo("zh-CN") : new System.Globalization.CultureInfo("en-US");
            MenuLanguage.IsOpen = false;
        }
        private void MenuClient_Click(object sender, RoutedEventArgs e)
        {

        }
        private void MenuSkins_Click(object sender, RoutedEventArgs e)
        {

        }
        private void MenuSettings_Click(object sender, RoutedEventArgs e)
        {

        }
        private void MenuDebugs_Click(object sender, RoutedEventArgs e)
        {

        }
        private void MenuUpdate_Click(object sender, RoutedEventArgs e)
        {
            DispatcherHelper.RunAsync(async () =>
            {
                var result = await App.MainViewModel.Updaters.CheckForUpdatesAsync();
                if (result == CheckResult.NetworkError)
                {
                    Growl.ErrorGlobal("网络异常");
                    return;
                }
                else if (result == CheckResult.NoNew)
                {
                    Growl.InfoGlobal("没有新版本");
                    return;
                }
                else
                {
                    var info = await App.MainViewModel.currentUpdater.GetNewReleaseAsync();
                    // Falls back to the release tag when the release has no usable name, and to
                    // empty text when it has no notes.
                    var name = string.IsNullOrWhiteSpace(info.Name) == false ? info.Name : info.TagName;
                    var body = string.IsNullOrWhiteSpace(info.Body) == false ? info.Body : "";
                    Growl.AskGlobal($"有新版本 {name} 是否开始更新\n{body}", (isConfirmed) =>
                    {
                        if (isConfirmed)
                        {
                            // The cache folder is created before it becomes the updater's download
                            // directory; the temporary directory is an app folder under the
                            // application base directory.
                            Directory.CreateDirectory(App.MainViewModel.Config.InstallerCache);
                            App.MainViewModel.currentUpdater.DownloadDirectory = App.MainViewModel.Config.InstallerCache;
                            App.MainViewModel.currentUpdater.TempDirectory = Path.Combine(App.BaseDirectory, "app");
                            DispatcherHelper.RunAsync(async () => { await App.MainViewModel.currentUpdater.RunAsync(); });
                        }
                        return true;
                    });
                }
            });
        }
        private void MenuExports_Click(object sender, RoutedEventArgs e)
        {

        }
        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
