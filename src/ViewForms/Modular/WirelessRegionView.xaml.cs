using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular
{
    /// <summary>
    /// Interaction logic for WirelessRegionView.xaml
    /// </summary>
    public partial class WirelessRegionView : Border
    {
        /// <summary>
        /// InitializeComponent builds the XAML tree, including the DrawerRightInContainer drawer.
        /// </summary>
        public WirelessRegionView()
        {
            InitializeComponent();
        }
    }
}
