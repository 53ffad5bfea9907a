// Stand-in for the HandyControl library, which is not served here.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Data;

namespace HandyControl.Controls
{
    /// <summary>
    /// A panel along one edge (<see cref="Dock"/>) of the area the drawer fills, showing the
    /// drawer's content while <see cref="IsOpen"/> is true. Clicking beside the panel closes it,
    /// and the change reaches a two-way binding on IsOpen. While closed the drawer draws nothing
    /// and takes no clicks. The template is in Themes/Generic.xaml.
    /// </summary>
    [TemplatePart(Name = MaskPartName, Type = typeof(UIElement))]
    public class Drawer : ContentControl
    {
        private const string MaskPartName = "PART_Mask";

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Drawer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DockProperty = DependencyProperty.Register(
            nameof(Dock), typeof(Dock), typeof(Drawer), new PropertyMetadata(Dock.Right));

        public static readonly DependencyProperty ShowModeProperty = DependencyProperty.Register(
            nameof(ShowMode), typeof(DrawerShowMode), typeof(Drawer), new PropertyMetadata(DrawerShowMode.Cover));

        private UIElement _mask;

        static Drawer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Drawer), new FrameworkPropertyMetadata(typeof(Drawer)));
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>The edge the panel sits on (default Right).</summary>
        public Dock Dock
        {
            get => (Dock)GetValue(DockProperty);
            set => SetValue(DockProperty, value);
        }

        public DrawerShowMode ShowMode
        {
            get => (DrawerShowMode)GetValue(ShowModeProperty);
            set => SetValue(ShowModeProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_mask != null)
            {
                _mask.MouseLeftButtonDown -= Mask_MouseLeftButtonDown;
            }

            base.OnApplyTemplate();

            _mask = GetTemplateChild(MaskPartName) as UIElement;
            if (_mask != null)
            {
                _mask.MouseLeftButtonDown += Mask_MouseLeftButtonDown;
            }
        }

        private void Mask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // SetCurrentValue keeps a binding on IsOpen in place and pushes the value to its source.
            SetCurrentValue(IsOpenProperty, false);
            e.Handled = true;
        }
    }
}
