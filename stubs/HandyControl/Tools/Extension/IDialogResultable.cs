// Stand-in for the HandyControl library, which is not served here.

using System;

namespace HandyControl.Tools.Extension
{
    /// <summary>A dialog's view model: the answer it gives and how it asks its view to close.</summary>
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }
}
