using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular;

/// <summary>
/// TCP CAT.1 客户端页面
/// </summary>
public partial class Cat1ClientView
{
    /// <summary>
    /// Only loads the markup. The drawer is declared in XAML.
    /// </summary>
    public Cat1ClientView()
    {
        InitializeComponent();
    }
}
