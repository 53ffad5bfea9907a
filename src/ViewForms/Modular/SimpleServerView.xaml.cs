using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular
{
    /// <summary>
    /// Interaction logic for SimpleServerView.xaml
    /// </summary>
    public partial class SimpleServerView : Border
    {
        /// <summary>
        /// InitializeComponent builds the XAML tree, including the DrawerRightInContainer drawer.
        /// </summary>
        public SimpleServerView()
        {
            InitializeComponent();
        }
    }
}
