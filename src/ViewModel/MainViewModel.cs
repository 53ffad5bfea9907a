using GalaSoft.MvvmLight;

namespace ScanToolkit.ViewModel
{
    /// <summary>
    /// 主界面 view model, registered by ViewModelLocator.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
    }
}
