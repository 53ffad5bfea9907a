// Stand-in for the HandyControl library, which is not served here.

using System;
using System.ComponentModel;
using System.Windows;
using HandyControl.Data;

namespace HandyControl.Themes
{
    /// <summary>
    /// A dictionary holding one skin (<see cref="GetSkin"/>) and the theme (<see cref="GetTheme"/>),
    /// both read from <see cref="Prefix"/>: by default this library's Themes/Skin&lt;skin&gt;.xaml and
    /// Themes/Theme.xaml. A subclass picks other files by overriding the two methods. The
    /// dictionaries load when a XAML declaration of the theme ends, and again whenever
    /// <see cref="Skin"/> or <see cref="Prefix"/> changes afterwards.
    /// </summary>
    public class Theme : ResourceDictionary, ISupportInitialize
    {
        /// <summary>Folder of this library's skin and theme dictionaries.</summary>
        public const string DefaultPrefix = "pack://application:,,,/HandyControl;component/Themes/";

        private string _prefix = DefaultPrefix;
        private SkinType _skin = SkinType.Default;
        private bool _initializing;

        /// <summary>The absolute URI (ending in '/') the dictionary file names are appended to.</summary>
        public string Prefix
        {
            get => _prefix;
            set
            {
                _prefix = value;
                UpdateResources();
            }
        }

        public SkinType Skin
        {
            get => _skin;
            set
            {
                _skin = value;
                UpdateResources();
            }
        }

        /// <summary>The dictionary of <paramref name="skinType"/>, or null for none.</summary>
        public virtual ResourceDictionary GetSkin(SkinType skinType)
        {
            return new ResourceDictionary { Source = new Uri(Prefix + $"Skin{skinType}.xaml", UriKind.Absolute) };
        }

        /// <summary>The theme dictionary, or null for none.</summary>
        public virtual ResourceDictionary GetTheme()
        {
            return new ResourceDictionary { Source = new Uri(Prefix + "Theme.xaml", UriKind.Absolute) };
        }

        void ISupportInitialize.BeginInit()
        {
            BeginInit();
            _initializing = true;
        }

        void ISupportInitialize.EndInit()
        {
            EndInit();
            _initializing = false;
            UpdateResources();
        }

        private void UpdateResources()
        {
            if (_initializing)
            {
                return;
            }

            MergedDictionaries.Clear();
            var skin = GetSkin(Skin);
            if (skin != null)
            {
                MergedDictionaries.Add(skin);
            }

            var theme = GetTheme();
            if (theme != null)
            {
                MergedDictionaries.Add(theme);
            }
        }
    }
}
