/*
 * Overrides the HandyControl theme so the Default skin loads Dark.xaml and the theme loads
 * MasterResource.xaml, each as an absolute URI built from the inherited Prefix.
 */
using HandyControl.Controls;
using HandyControl.Data;
using System;
using System.Windows;

namespace ScanToolkit.Resources
{
    public class MasterTheme: HandyControl.Themes.Theme
    {
        public override ResourceDictionary GetSkin(SkinType skinType)
        {
            switch (skinType)
            {
                case SkinType.Default:
                    return new ResourceDictionary { Source = new Uri(Prefix + "Dark.xaml", UriKind.Absolute) };

                default:
                    // Any skin type other than Default yields no dictionary.
                    return null;
            }
        }
        public override ResourceDictionary GetTheme()
        {
            return new ResourceDictionary { Source = new Uri(Prefix + "MasterResource.xaml", UriKind.Absolute) };
        }
    }
}
