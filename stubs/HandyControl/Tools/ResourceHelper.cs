// Stand-in for the HandyControl library, which is not served here.

using System;
using System.Reflection;
using System.Windows;
using HandyControl.Data;

namespace HandyControl.Tools
{
    /// <summary>Finds skin dictionaries and application resources.</summary>
    public static class ResourceHelper
    {
        /// <summary>This library's skin dictionary, Themes/Skin&lt;skin&gt;.xaml.</summary>
        public static ResourceDictionary GetSkin(SkinType skin)
        {
            return GetSkin(typeof(ResourceHelper).Assembly, "Themes", skin);
        }

        /// <summary>
        /// The skin dictionary Skin&lt;skin&gt;.xaml in folder <paramref name="themePath"/> of
        /// <paramref name="assembly"/>:
        /// pack://application:,,,/&lt;assembly name&gt;;component/&lt;themePath&gt;/Skin&lt;skin&gt;.xaml.
        /// </summary>
        public static ResourceDictionary GetSkin(Assembly assembly, string themePath, SkinType skin)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            var folder = (themePath ?? string.Empty).Replace('\\', '/').Trim('/');
            var path = folder.Length == 0 ? $"Skin{skin}.xaml" : $"{folder}/Skin{skin}.xaml";
            return new ResourceDictionary
            {
                Source = new Uri($"pack://application:,,,/{assembly.GetName().Name};component/{path}", UriKind.Absolute)
            };
        }

        /// <summary>The application resource under <paramref name="key"/>, or default when there is
        /// none of type <typeparamref name="T"/>.</summary>
        public static T GetResource<T>(string key)
        {
            return Application.Current?.TryFindResource(key) is T resource ? resource : default;
        }
    }
}
