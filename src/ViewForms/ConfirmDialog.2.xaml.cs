using System.Windows;
using System.Windows.Controls;
using HandyControl.Data;
using NetumModule;
using HandyControl.Tools;
using ScanToolkit.Models;

namespace ScanToolkit.ViewForms
{
    public partial class ConfirmDialog : Border
    {
        public ConfirmDialog()
        {
            InitializeComponent();
            // The dialog binds to its own members, so it is its own data context.
            DataContext = this;
        }
    }
}
