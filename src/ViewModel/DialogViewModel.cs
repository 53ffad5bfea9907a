/*
 * Backs a dialog that shows a Message, exposes a string Result and closes through a command. The
 * constructor also switches the application's language resources according to
 * App.Settings.Language. CloseCommand runs Close, which calls whatever CloseAction the dialog host
 * has assigned.
 */
namespace ScanToolkit.ViewModel
{
    using System;
    using System.Windows;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using HandyControl.Tools.Extension;
    using ScanToolkit.Common;
    using ScanToolkit.Common.Enums;

    public class DialogViewModel : ViewModelBase, IDialogResultable<string>
    {
        private Action _closeAction;
        private string _message;
        private string _result;

        public DialogViewModel()
        {
            var language = App.Settings.Language;
            // Only "en" selects English. Any other value, including an unknown code or null, falls
            // to default and loads the zh-cn dictionary.
            switch (language)
            {
                    default:
                    case "zh-cn":
                        Application.Current.Resources.Remove("Lang");
                        // Merged dictionaries added later win on duplicate keys, so the dictionary
                        // added here supplies the language strings looked up afterwards.
                        Application.Current.Resources.MergedDictionaries.Add(App.LoadComponent(new Uri("pack://application:,,,/Resource/Lang/zh-cn.xaml", UriKind.Absolute)) as ResourceDictionary);
                        break;
                    
                    case "en":
                        Application.Current.Resources.Remove("Lang");
                        Application.Current.Resources.MergedDictionaries.Add(App.LoadComponent(new Uri("pack://application:,,,/Resource/Lang/en-us.xaml", UriKind.Absolute)) as ResourceDictionary);
                        break;
            }
        }

        public Action CloseAction
        {
            get => _closeAction;
            set => Set(ref _closeAction, value);
        }

        public string Result
        {
            get => _result;
            set => Set(ref _result, value);
        }

        public string Message
        {
            get => _message;
            set => Set(ref _message, value);
        }

        /// <summary>
        /// Each read builds a new Lazy and returns its value, so every access yields a new
        /// RelayCommand bound to Close.
        /// </summary>
        public RelayCommand CloseCommand => new Lazy<RelayCommand>(GetCloseCommandLazy).Value;

        private void Close()
        {
            // If no host has set CloseAction, running the command does nothing.
            CloseAction?.Invoke();
        }

        private RelayCommand GetCloseCommandLazy()
        {
            return new RelayCommand(Close);
        }
    }
}
