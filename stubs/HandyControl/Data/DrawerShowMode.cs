// Stand-in for the HandyControl library, which is not served here.

namespace HandyControl.Data
{
    /// <summary>
    /// How an open <see cref="Controls.Drawer"/> shows. Cover dims the area under the panel; Push and
    /// Press show the panel over the area without dimming it. Clicking beside the panel closes it in
    /// every mode.
    /// </summary>
    public enum DrawerShowMode
    {
        Cover,
        Push,
        Press
    }
}
