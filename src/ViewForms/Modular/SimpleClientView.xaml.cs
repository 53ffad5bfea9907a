/*
 * Border-derived view whose code-behind only calls InitializeComponent, so all of its content and
 * behaviour come from its XAML.
 */
using HandyControl.Data;
using System.Windows;
using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular
{
    /// <summary>
    /// 单个标签显示界面
    /// </summary>
    public partial class SimpleClientView : Border
    {
        public SimpleClientView()
        {
            InitializeComponent();
        }
    }
}
