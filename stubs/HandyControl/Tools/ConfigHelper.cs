// Stand-in for the HandyControl library, which is not served here.

using System.Windows;
using System.Windows.Navigation;

namespace HandyControl.Tools
{
    /// <summary>Program-wide settings of the library.</summary>
    public class ConfigHelper
    {
        /// <summary>Key of the window style in Themes/Theme.xaml.</summary>
        public const string WindowStyleKey = "WindowStyle";

        /// <summary>Key of the navigation window style in Themes/Theme.xaml.</summary>
        public const string NavigationWindowStyleKey = "NavigationWindowStyle";

        private object _windowStyleKey;
        private object _navigationWindowStyleKey;
        private bool _handlerRegistered;

        private ConfigHelper()
        {
        }

        public static ConfigHelper Instance { get; } = new ConfigHelper();

        /// <summary>
        /// Sets the language of the library's own texts. This stand-in shows no texts of its own
        /// (its message boxes use the system's button captions), so there is nothing to set.
        /// </summary>
        public void SetLang(string lang)
        {
        }

        /// <summary>
        /// Gives every window without a style of its own the style found under
        /// <paramref name="resourceKey"/>, or, when null, the library's window style
        /// (<see cref="WindowStyleKey"/>, Themes/Theme.xaml). The style follows skin changes.
        /// </summary>
        public void SetWindowDefaultStyle(object resourceKey = null)
        {
            _windowStyleKey = resourceKey ?? WindowStyleKey;
            RegisterHandler();
        }

        /// <summary>As <see cref="SetWindowDefaultStyle"/>, for navigation windows
        /// (<see cref="NavigationWindowStyleKey"/> when null).</summary>
        public void SetNavigationWindowDefaultStyle(object resourceKey = null)
        {
            _navigationWindowStyleKey = resourceKey ?? NavigationWindowStyleKey;
            RegisterHandler();
        }

        private void RegisterHandler()
        {
            if (_handlerRegistered)
            {
                return;
            }

            _handlerRegistered = true;
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
                new RoutedEventHandler(Window_Loaded));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Window window) ||
                window.ReadLocalValue(FrameworkElement.StyleProperty) != DependencyProperty.UnsetValue)
            {
                return;
            }

            var key = window is NavigationWindow ? _navigationWindowStyleKey : _windowStyleKey;
            if (key != null && window.TryFindResource(key) is Style)
            {
                window.SetResourceReference(FrameworkElement.StyleProperty, key);
            }
        }
    }
}
