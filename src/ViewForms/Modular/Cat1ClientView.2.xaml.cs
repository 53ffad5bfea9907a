using ScanToolkit.Helpers;
using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular
{
    /// <summary>
    /// 4G标签显示
    /// </summary>
    public partial class Cat1ClientView : Border
    {
        public Cat1ClientView()
        {
            // Layout and bindings for the 4G tab are defined in XAML.
            InitializeComponent();
        }
    }
}
