/*
 * Border-derived view whose code-behind does nothing beyond loading the layout defined in its
 * XAML.
 */
using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular
{
    /// <summary>
    /// 多区域标签显示界面
    /// </summary>
    public partial class MultipleRegionView : Border
    {
        public MultipleRegionView()
        {
            InitializeComponent();
        }
    }
}
