// Stand-in for the HandyControl library, which is not served here.

using System;
using System.Windows;

namespace HandyControl.Controls
{
    /// <summary>
    /// The standard message box (System.Windows.MessageBox), owned by the program's active window.
    /// Callable from any thread: the box is shown on the UI thread and the caller waits for the
    /// answer.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(
            string messageBoxText,
            string caption = null,
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return (MessageBoxResult)dispatcher.Invoke(
                    new Func<MessageBoxResult>(() => Show(messageBoxText, caption, button, icon, defaultResult)));
            }

            var text = messageBoxText ?? string.Empty;
            var title = caption ?? string.Empty;
            var owner = FindOwner();
            return owner != null
                ? System.Windows.MessageBox.Show(owner, text, title, button, icon, defaultResult)
                : System.Windows.MessageBox.Show(text, title, button, icon, defaultResult);
        }

        private static System.Windows.Window FindOwner()
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }

            foreach (System.Windows.Window window in application.Windows)
            {
                if (window.IsActive)
                {
                    return window;
                }
            }

            var main = application.MainWindow;
            return main != null && main.IsVisible ? main : null;
        }
    }
}
