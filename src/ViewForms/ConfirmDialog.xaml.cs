using System.Windows.Controls;

namespace ScanToolkit.ViewForms;

/// <summary>
/// 提示对话框
/// </summary>
public partial class ConfirmDialog
{
    /// <summary>
    /// Loads the markup and makes the dialog its own data context.
    /// </summary>
    public ConfirmDialog()
    {
        InitializeComponent();
        // The dialog binds to its own members, so it is its own data context.
        DataContext = this;
    }
}
