/*
 * Registers every view model type with the MvvmLight SimpleIoc default container and exposes one
 * property per view model for bindings. Registration happens in the constructor, and Instance
 * creates a single locator lazily on first access, so code that goes through Instance always finds
 * the types registered. Each property asks the container for its type. Without a key, SimpleIoc
 * creates the instance on the first request and returns that same instance afterwards, so views
 * bound to the same property share one view model.
 */
namespace ScanToolkit.ViewModel
{

    using System;
    using GalaSoft.MvvmLight.Ioc;
    using ScanToolkit.ViewModel.Modular;

    /// <summary>
    ///     This class contains static references to all the view models in the
    ///     application and provides an entry point for the bindings.
    ///     <para>
    ///     <see href="http://www.mvvmlight.net">
    ///         Learn more about MVVM Light ViewModelLocator here
    ///     </see>
    ///     .
    ///     </para>
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Registration only records the types; no view model is constructed until a property
            // below requests it. Constructors such as DialogViewModel's language switch therefore
            // run on first use.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<NonClientAreaViewModel>();
            SimpleIoc.Default.Register<DialogViewModel>();
            SimpleIoc.Default.Register<ReceiveClientViewModel>();
            SimpleIoc.Default.Register<SimpleClientViewModel>();
            SimpleIoc.Default.Register<SimpleServerViewModel>();
            SimpleIoc.Default.Register<MultipleRegionViewModel>();
            SimpleIoc.Default.Register<WirelessRegionViewModel>();
            SimpleIoc.Default.Register<MQTTClientViewViewModel>();
            SimpleIoc.Default.Register<Cat1ClientViewViewModel>();
        }

        /// <summary>
        /// Lazy's default thread-safe mode runs the factory at most once, even if Instance is first
        /// read from several threads at the same time.
        /// </summary>
        private static readonly Lazy<ViewModelLocator> instance = new Lazy<ViewModelLocator>(() => new ViewModelLocator());

        //启动界面 主界面 
        public static ViewModelLocator Instance => instance.Value;

        //主界面
        public MainViewModel Main => SimpleIoc.Default.GetInstance<MainViewModel>();

        public NonClientAreaViewModel NonClientArea => SimpleIoc.Default.GetInstance<NonClientAreaViewModel>();

        //功能界面

        public DialogViewModel Dialog => SimpleIoc.Default.GetInstance<DialogViewModel>();
        public ReceiveClientViewModel Receive => SimpleIoc.Default.GetInstance<ReceiveClientViewModel>();

        public SimpleClientViewModel Client => SimpleIoc.Default.GetInstance<SimpleClientViewModel>();
        public SimpleServerViewModel Server => SimpleIoc.Default.GetInstance<SimpleServerViewModel>();
        public MultipleRegionViewModel Multiple => SimpleIoc.Default.GetInstance<MultipleRegionViewModel>();
        public WirelessRegionViewModel Wireless => SimpleIoc.Default.GetInstance<WirelessRegionViewModel>();
        public MQTTClientViewViewModel MQTTClient => SimpleIoc.Default.GetInstance<MQTTClientViewViewModel>();
        public Cat1ClientViewViewModel Cat1Client => SimpleIoc.Default.GetInstance<Cat1ClientViewViewModel>();

    }
}
