/*
 * Code-behind for a Border-derived view; constructing it only loads the layout declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace ScanToolkit.ViewForms.Modular
{
    /// <summary>
    /// MQTT标签显示
    /// </summary>
    public partial class MQTTClientView : Border
    {
        public MQTTClientView()
        {
            InitializeComponent();
        }
    }
}
