using System.Windows;
using System.Windows.Controls;

namespace ScanToolkit.Extension
{
    public class PasswordExtensions
    {
        /// <summary>
        /// The default is null, so a bound empty password still raises the change that attaches
        /// the TextChanged handler. The change callback only acts on a TextBox target.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
                typeof(string), typeof(PasswordExtensions),
                new FrameworkPropertyMetadata(null, OnPasswordPropertyChanged));

        public static string GetPassword(DependencyObject obj)
        {
            return (string)obj.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject obj, string value)
        {
            obj.SetValue(PasswordProperty, value);
        }

        static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textbox)
            {
                // On the first change the handler is attached after this assignment, so this write
                // does not reach it.
                textbox.Text = (string)e.NewValue;

                // Attached once, on the change from the null default; later changes reuse it.
                if (e.OldValue == null) textbox.TextChanged += (o, args) =>
                {
                    // The text is pushed back only while Password is bound. Writing the same
                    // string again does not re-raise the property change, so the two do not loop.
                    if (textbox.GetBindingExpression(PasswordProperty) != null)
                    {
                        SetPassword(d, textbox.Text);
                    }
                };
            }
        }
    }
}
