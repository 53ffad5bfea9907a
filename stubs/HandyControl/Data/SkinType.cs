// Stand-in for the HandyControl library, which is not served here.

namespace HandyControl.Data
{
    /// <summary>The colour sets of Themes/Skin&lt;name&gt;.xaml.</summary>
    public enum SkinType
    {
        Default,
        Dark,
        Violet
    }
}
