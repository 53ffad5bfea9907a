using HandyControl.Controls;
using HandyControl.Themes;
using HandyControl.Tools;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ScanToolkit.ViewForms.SubForms
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : HandyControl.Controls.Window
    {
        /// <summary>
        /// Registered as dependency properties so the XAML can bind to them; the constructor sets
        /// them.
        /// </summary>
        public static readonly DependencyProperty SoftwareNameProperty = DependencyProperty.Register(
            nameof(SoftwareName), typeof(string), typeof(AboutWindow), new PropertyMetadata(default(string)));

        /// <summary>
        /// Holds the version text shown in the window, null by default until the constructor
        /// assigns it.
        /// </summary>
        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register(
            nameof(Version), typeof(string), typeof(AboutWindow), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty CopyRightProperty = DependencyProperty.Register(
            nameof(CopyRight), typeof(string), typeof(AboutWindow), new PropertyMetadata(default(string)));

        public AboutWindow()
        {
            InitializeComponent();
            SoftwareName = InstanceManager.Name;
            Version = VersionHelper.GetVersion();
            CopyRight = VersionHelper.GetCopyright();
        }

        public string SoftwareName
        {
            // The cast is needed because GetValue returns object; with nothing assigned it returns
            // the registered default, null.
            get => (string)GetValue(SoftwareNameProperty);
            set => SetValue(SoftwareNameProperty, value);
        }

        public string Version
        {
            get => (string)GetValue(VersionProperty);
            set => SetValue(VersionProperty, value);
        }



        public string CopyRight
        {
            get => (string)GetValue(CopyRightProperty);
            set => SetValue(CopyRightProperty, value);
        }
    }
}
