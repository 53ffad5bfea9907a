/*
 * Lets the user pick a working mode from buttons on the main window content. Each button's Tag
 * text selects a WorkingMode value, which is stored in the shared App.Settings. The value is then
 * broadcast through the MVVM Light messenger under the SwitchWorking token.
 */
using GalaSoft.MvvmLight.Messaging;
using ScanToolkit.Common.Enums;
using ScanToolkit.Data;
using System.Windows;
using System.Windows.Controls;

namespace ScanToolkit.ViewForms;

/// <summary>
/// 主窗口内容
/// </summary>
public partial class MainWindowContent
{
    public MainWindowContent()
    {
        InitializeComponent();
    }


    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Tags are matched exactly and case-sensitively. "Receive" gives WorkingMode.Receive,
        // while any text not listed, such as "receive", falls to None.
        switch (((Button)sender).Tag.ToString())
        {
            case "Receive":
                {
                    App.Settings.WorkingMode = WorkingMode.Receive;
                    break;
                }
            case "Client":
                {
                    App.Settings.WorkingMode = WorkingMode.Client;
                    break;
                }
            case "Server":
                {
                    App.Settings.WorkingMode = WorkingMode.Server;
                    break;
                }
            case "Multiple":
                {
                    App.Settings.WorkingMode = WorkingMode.Multiple;
                    break;
                }
            case "Wireless":
                {
                    App.Settings.WorkingMode = WorkingMode.Wireless;
                    break;
                }
            case "MQTTClient":
                {
                    App.Settings.WorkingMode = WorkingMode.MQTTClient;
                    break;
                }
            case "Cat1Client":
                {
                    App.Settings.WorkingMode = WorkingMode.Cat1Client;
                    break;
                }
            default:
                {
                    App.Settings.WorkingMode = WorkingMode.None;
                    break;
                }
        }

        // The mode is stored before sending, so a receiver that reads App.Settings.WorkingMode
        // sees the same value as the message payload.
        Messenger.Default.Send(
                               App.Settings.WorkingMode,
                               MessageToken.SwitchWorking);
    }
}
