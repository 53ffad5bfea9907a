// Stand-in for the HandyControl library, which is not served here.

using System.Collections;
using System.Windows;

namespace HandyControl.Controls
{
    /// <summary>
    /// A window that shows <see cref="NonClientAreaContent"/> in a bar above its content. The
    /// operating system still draws the title bar; the template is in Themes/Generic.xaml.
    /// </summary>
    public class Window : System.Windows.Window
    {
        public static readonly DependencyProperty NonClientAreaContentProperty = DependencyProperty.Register(
            nameof(NonClientAreaContent), typeof(object), typeof(Window),
            new PropertyMetadata(null, OnNonClientAreaContentChanged));

        private object _logicalNonClientAreaContent;

        static Window()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(typeof(Window)));
        }

        /// <summary>What the bar above the content shows (usually an element declared in XAML).</summary>
        public object NonClientAreaContent
        {
            get => GetValue(NonClientAreaContentProperty);
            set => SetValue(NonClientAreaContentProperty, value);
        }

        /// <summary>
        /// The bar's content joins the window's logical tree, so it inherits the window's DataContext
        /// and resources like the main content does.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new ArrayList();
                var baseChildren = base.LogicalChildren;
                if (baseChildren != null)
                {
                    while (baseChildren.MoveNext())
                    {
                        children.Add(baseChildren.Current);
                    }
                }

                if (_logicalNonClientAreaContent != null)
                {
                    children.Add(_logicalNonClientAreaContent);
                }

                return children.GetEnumerator();
            }
        }

        private static void OnNonClientAreaContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (Window)d;
            if (window._logicalNonClientAreaContent != null)
            {
                window.RemoveLogicalChild(window._logicalNonClientAreaContent);
                window._logicalNonClientAreaContent = null;
            }

            // Only an element without a logical parent can be adopted; anything else (text, data)
            // is simply presented.
            if (e.NewValue is FrameworkElement element && element.Parent == null)
            {
                window.AddLogicalChild(element);
                window._logicalNonClientAreaContent = element;
            }
        }
    }
}
