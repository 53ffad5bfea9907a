/*
 * A Button subclass that adds four dependency properties: brushes for hover and press, a corner
 * radius and an image source. Each CLR property is a thin wrapper over GetValue and SetValue on
 * its registered property. Beyond loading its XAML in the constructor, the class adds no behavior,
 * so the values take effect only through styles or templates that bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ScanToolkit.Controls
{
    /// <summary>
    /// IconButton.xaml 的交互逻辑
    /// </summary>
    public partial class ImageButton : Button
    {
        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs; the
        /// class itself never reads this value back.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(ImageButton));
        public static readonly DependencyProperty MouseDownBackgroundProperty = DependencyProperty.Register("MouseDownBackground", typeof(Brush), typeof(ImageButton));
        /// <summary>
        /// With null metadata the default is a CornerRadius of 0 on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ImageButton), null);
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageButton), null);
        public ImageButton()
        {
            // Loads the companion XAML; it must run before anything defined there is used.
            this.InitializeComponent();
        }

        /// <summary>
        /// Adds nothing to the base template handling.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        public Brush MouseOverBackground
        {
            get
            {
                return (Brush)base.GetValue(ImageButton.MouseOverBackgroundProperty);
            }
            set
            {
                base.SetValue(ImageButton.MouseOverBackgroundProperty, value);
            }
        }

        public Brush MouseDownBackground
        {
            get
            {
                return (Brush)base.GetValue(ImageButton.MouseDownBackgroundProperty);
            }
            set
            {
                base.SetValue(ImageButton.MouseDownBackgroundProperty, value);
            }
        }
        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)base.GetValue(ImageButton.CornerRadiusProperty);
            }
            set
            {
                base.SetValue(ImageButton.CornerRadiusProperty, value);
            }
        }
        public ImageSource Image
        {
            get
            {
                return (ImageSource)base.GetValue(ImageButton.ImageProperty);
            }
            set
            {
                base.SetValue(ImageButton.ImageProperty, value);
            }
        }
    }
}
