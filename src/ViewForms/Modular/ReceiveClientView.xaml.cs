/*
 * Border-derived view; its constructor only builds the XAML-declared layout, and no behaviour is
 * added in code.
 */
using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular
{
    /// <summary>
    /// 会话标签显示
    /// </summary>
    public partial class ReceiveClientView : Border
    {
        public ReceiveClientView()
        {
            InitializeComponent();
        }
    }
}
