using HandyControl.Controls;
using ScanToolkit.Helpers;
using ScanToolkit.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ScanToolkit.ViewForms
{
    public partial class MainWindowContent : Border
    {
        public MainWindowContent()
        {
            // InitializeComponent loads the XAML and must run before named elements are used.
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
