/*
 * Supplies the bindings for the title-bar area: the software name, the version text, and whether
 * the update and mode-switch elements show. The values are read from InstanceManager and
 * App.Settings in the constructor. Every property except ContextMenuIsShow raises a change
 * notification through MvvmLight's Set when assigned.
 */
namespace ScanToolkit.ViewModel
{
    using System.Windows;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using ScanToolkit.Common;
    using ScanToolkit.Common.Enums;

    public class NonClientAreaViewModel : ViewModelBase
    {
        private string _versionInfo;
        private string _softwareName;
        private Visibility _switchmodeVisibility;
        private Visibility _updateVisibility;
        private bool _contextMenuIsBlink;

        public NonClientAreaViewModel()
        {
            SoftwareName = InstanceManager.Name;
            VersionInfo = InstanceManager.VersionText;
            // Collapsed removes the element from layout entirely, unlike Hidden, so the update
            // element takes no space when updates are off.
            UpdateVisibility = App.Settings.IsUpgrade == true ? Visibility.Visible : Visibility.Collapsed;
            // Only the Multiple working mode shows the mode-switch element; every other mode,
            // including None, collapses it.
            SwitchmodeVisibility = App.Settings.WorkingMode == WorkingMode.Multiple ? Visibility.Visible : Visibility.Collapsed;
        }

        public string VersionInfo
        {
            get => _versionInfo;
            set => Set(ref _versionInfo, value);
        }

        public string SoftwareName
        {
            get => _softwareName;
            set => Set(ref _softwareName, value);
        }

        public Visibility SwitchmodeVisibility
        {
            get => _switchmodeVisibility;
            set => Set(ref _switchmodeVisibility, value);
        }
        public Visibility UpdateVisibility
        {
            get => _updateVisibility;
            set => Set(ref _updateVisibility, value);
        }

        public bool ContextMenuIsShow { get; set; }

        public bool ContextMenuIsBlink
        {
            get => _contextMenuIsBlink;
            set => Set(ref _contextMenuIsBlink, value);
        }

        public RelayCommand<object> MouseCmd => new RelayCommand<object>(str => { });

        public RelayCommand SendNotificationCmd => new RelayCommand(SendNotification);

        private void SendNotification()
        {
        }

   
    }
}
