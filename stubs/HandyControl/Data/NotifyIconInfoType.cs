// Stand-in for the HandyControl library, which is not served here.

namespace HandyControl.Data
{
    /// <summary>The icon a tray balloon shows next to its text.</summary>
    public enum NotifyIconInfoType
    {
        None,
        Info,
        Warning,
        Error
    }
}
