/*
 * Handles clicks in the window's title area. One menu item returns to mode selection, a language
 * popup switches the UI culture, and a config popup changes the skin, exports logs or settings to
 * a zip file, starts an update check or shows the about window. Language and skin changes are
 * written to the shared App.Settings and saved at once through SettingManager.SaveAllSettings.
 * Mode and language changes reach the rest of the program only through the MVVM Light messages
 * SwitchWorking and SupportedLanguageChanged sent here.
 */
using FSLib.App.SimpleUpdater;
using GalaSoft.MvvmLight.Messaging;
using HandyControl.Data;
using HandyControl.Tools;
using Microsoft.Win32;
using NetumModule;
using ScanToolkit.Data;
using ScanToolkit.ViewForms.SubForms;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Window = System.Windows.Window;

namespace ScanToolkit.ViewForms;

/// <summary>
/// Interaction logic for NonClientAreaContent.xaml
/// </summary>
public partial class NonClientAreaContent
{
    public NonClientAreaContent()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sends the same SwitchWorking message as the mode buttons, with None stored and sent as the
    /// payload.
    /// </summary>
    private void MenuWorking_Click(object sender, RoutedEventArgs e)
    {
        App.Settings.WorkingMode = Common.Enums.WorkingMode.None;
        Messenger.Default.Send(App.Settings.WorkingMode, MessageToken.SwitchWorking);
    }

    private void ButtonLanguage_OnClick(object sender, RoutedEventArgs e)
    {
        // The menu opens below the language button and is shifted 8 units left and 8 up from
        // there; the config menu uses the same placement.
        MenuLanguage.PlacementTarget = ButtonLanguage;
        MenuLanguage.Placement = PlacementMode.Bottom;
        MenuLanguage.HorizontalOffset = -8;
        MenuLanguage.VerticalOffset = -8;
        MenuLanguage.IsOpen = true;
    }

    private void MenuLanguage_Click(object sender, RoutedEventArgs e)
    {
        // The handler sits on the menu, so the clicked item is taken from e.OriginalSource.
        // Anything that is not a MenuItem with a string Tag is ignored and leaves the menu open.
        var obj = e.OriginalSource as MenuItem;
        if (obj == null)
        {
            return;
        }

        if (obj.Tag is not string lang)
        {
            return;
        }

        MenuLanguage.IsOpen = false;

        // Picking the stored language only closes the menu. This check runs before "auto" is
        // resolved, so it compares the raw Tag.
        if (lang.Equals(App.Settings.Language))
        {
            return;
        }

        if (lang == "auto")
        {
            // For "auto", the installed UI culture name is lowercased, so "de-DE" becomes "de-de".
            // If App.Settings.Languages lacks that exact name, "en" is used.
            lang = CultureInfo.InstalledUICulture.Name.ToLower();
            if (!App.Settings.Languages.Contains(lang))
            {
                lang = "en";
            }
        }

        // The culture is applied to the config helper and the localized resource provider before
        // the setting is saved and the message sent. A listener that reads localized strings on
        // that message therefore gets the new culture.
        ConfigHelper.Instance.SetLang(lang);
        Properties.Languages.LangProvider.Culture = new CultureInfo(lang);

        App.Settings.Language = lang;
        SettingManager.SaveAllSettings();
        Messenger.Default.Send(
                               (object)null,
                               MessageToken.SupportedLanguageChanged);
    }

    private void ButtonConfig_OnClick(object sender, RoutedEventArgs e)
    {
        MenuConfig.PlacementTarget = ButtonConfig;
        MenuConfig.Placement = PlacementMode.Bottom;
        MenuConfig.HorizontalOffset = -8;
        MenuConfig.VerticalOffset = -8;
        MenuConfig.IsOpen = true;
    }

    private void MenuSkins_Click(object sender, RoutedEventArgs e)
    {
        var obj = e.OriginalSource as MenuItem;
        if (obj == null)
        {
            return;
        }

        // Only items whose Tag is a SkinType are handled. The new skin is saved before
        // App.UpdateSkin applies it.
        if (obj.Tag is not SkinType type)
        {
            return;
        }


        MenuConfig.IsOpen = false;

        if (type.Equals(App.Settings.Skin))
        {
            return;
        }

        App.Settings.Skin = type;
        SettingManager.SaveAllSettings();
        ((App)Application.Current).UpdateSkin(type);
    }

    private void MenuExport_Click(object sender, RoutedEventArgs e)
    {
        var obj = e.OriginalSource as MenuItem;
        if (obj == null)
        {
            return;
        }

        if (obj.Tag is not string tag)
        {
            return;
        }


        MenuConfig.IsOpen = false;

        // "Logs" and "Conf" each open a save dialog whose default name is the local time formatted
        // as yyyyMMddHHmmss plus "-Logs.zip" or "-Config.zip". Any other tag only closes the menu.
        if (tag == "Logs")
        {
            var saveFileDialog =
                    new SaveFileDialog
                    {
                        DefaultExt = "zip",
                        FileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "-Logs.zip",
                        Filter = "Logs Zip (*.zip)|*.zip|All files (*.*)|*.*",
                    };
            if (saveFileDialog.ShowDialog() == true)
            {
                DebugHelper.WriteLine("Export Logs.");

                var exportPath = saveFileDialog.FileName;
                DebugHelper.WriteLine("Export started: " + exportPath);
                // The export runs on a thread-pool task that is not awaited, so the handler
                // returns without waiting for the zip to be written.
                _ = Task.Run(() => { SettingManager.Export(InstanceManager.LogsFolder, exportPath); });
                DebugHelper.WriteLine("Export completed: " + exportPath);
            }
        }

        if (tag == "Conf")
        {
            var saveFileDialog =
                    new SaveFileDialog
                    {
                        DefaultExt = "zip",
                        FileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "-Config.zip",
                        Filter = "Config Zip (*.zip)|*.zip|All files (*.*)|*.*",
                    };
            if (saveFileDialog.ShowDialog() == true)
            {
                DebugHelper.WriteLine("Export Config.");

                var exportPath = saveFileDialog.FileName;
                DebugHelper.WriteLine("Export started: " + exportPath);
                _ = Task.Run(() =>
                {
                    // Saving and exporting run in the same task, so the save finishes before
                    // Export is called.
                    SettingManager.SaveAllSettings();
                    SettingManager.Export(exportPath, true);
                });
                DebugHelper.WriteLine("Export completed: " + exportPath);
            }
        }
    }

    /// <summary>
    /// Only closes the config menu.
    /// </summary>
    private void MenuSettings_Click(object sender, RoutedEventArgs e)
    {
        MenuConfig.IsOpen = false;
    }

    /// <summary>
    /// Only closes the config menu.
    /// </summary>
    private void MenuDebugs_Click(object sender, RoutedEventArgs e)
    {
        MenuConfig.IsOpen = false;
    }

    private void MenuUpdate_Click(object sender, RoutedEventArgs e)
    {
        MenuConfig.IsOpen = false;
        // Closes the menu, then asks the SimpleUpdater library to check for updates within the
        // running process.
        Updater.Instance.BeginCheckUpdateInProcess();
    }

    private void MenuAbout_Click(object sender, RoutedEventArgs e)
    {
        MenuConfig.IsOpen = false;
        // The about window is owned by the main window and shown modally, so this handler waits
        // until it closes.
        Window window = new AboutWindow
                        {
                                Owner = Application.Current.MainWindow
                        };
        window.ShowDialog();
    }
}
