using System.Windows.Controls;

namespace ScanToolkit.ViewForms;

/// <summary>
/// 提示对话框
/// </summary>
public partial class ConfirmDialog
{
    /// <summary>
    /// Only loads the markup. The dialog has no code-behind logic.
    /// </summary>
    public ConfirmDialog()
    {
        InitializeComponent();
    }
}
