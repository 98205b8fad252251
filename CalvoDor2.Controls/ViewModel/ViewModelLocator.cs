/*
 * Makes MVVM Light's SimpleIoc the CommonServiceLocator provider and registers every service and
 * view model once, in a static constructor that runs before the class is first used. Views bind to
 * its instance properties, and each property resolves through ServiceLocator.Current. A
 * default-key request returns the one cached instance, while ActivityPanelControlView asks with a
 * fresh key each time and so gets a new object on every read.
 */
using System;
using CommonServiceLocator;
using CalvoDor2.Controls.ViewModel.Activities;
using CalvoDor2.Core.BL;
using CalvoDor2.Core.Services;
using CalvoDor2.Core.Services.Interfaces;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.Services;


namespace CalvoDor2.Controls.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Registers the services and view models with the locator.
        /// </summary>
        static ViewModelLocator()
        {
            // Must run before any property below is read, because they all resolve through
            // ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => GalaSoft.MvvmLight.Ioc.SimpleIoc.Default);

            // register all services

            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IConfigService, ConfigService>();
            // Concrete types registered without an interface are resolved by their own type.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ApiAppClient>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<FileAppClient>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ICalvoDorService, CalvoDorService>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IBlobStorageService, BlobStorageService>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IAwsStorageService, AwsStorageService>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IGlobalDataService, GlobalDataService>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IOpenFolderDialogService, OpenFolderDialogService>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IOpenFileDialogService, OpenFileDialogService>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IMessageBoxService, MessageBoxService>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IShowWebViewService, ShowWebViewService>();

            // register viewmodels
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SelectActivityControlViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<DraggableObjectsControlViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ActivityPanelControlViewModel>();
            // The true argument creates these two immediately, so TimerControlViewModel is already
            // listening for timer messages before any view asks for it.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ClassCodePanelControlViewModel>(true);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<TimerControlViewModel>(true);
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ActivitySlideShowControlViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<SignInPanelControlViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ToolbarViewModel>();
        }

        /// <summary>
        /// This property creates new instance on demand therefore multiple instances can exist
        /// </summary>
        public ActivityPanelControlViewModel ActivityPanelControlView => ServiceLocator.Current.GetInstance<ActivityPanelControlViewModel>(Guid.NewGuid().ToString());

        /// <summary>
        /// With no key given, SimpleIoc returns the same instance on every read.
        /// </summary>
        public ClassCodePanelControlViewModel ClassCodePanelControlView => ServiceLocator.Current.GetInstance<ClassCodePanelControlViewModel>();

        public TimerControlViewModel TimerControlView => ServiceLocator.Current.GetInstance<TimerControlViewModel>();

        public SelectActivityControlViewModel SelectActivityControlView => ServiceLocator.Current.GetInstance<SelectActivityControlViewModel>();

        public DraggableObjectsControlViewModel DraggableObjectsControlView => ServiceLocator.Current.GetInstance<DraggableObjectsControlViewModel>();

        public ActivitySlideShowControlViewModel ActivitySlideShowControlView => ServiceLocator.Current.GetInstance<ActivitySlideShowControlViewModel>();

        public ToolbarViewModel ToolbarView => ServiceLocator.Current.GetInstance<ToolbarViewModel>();

        /// <summary>
        /// Has no body; calling it only guarantees that the static constructor has run.
        /// </summary>
        public static void Cleanup()
        {
        }

        /// <summary>
        /// Has no body; calling it only ensures the registrations above are done.
        /// </summary>
        public static void Init()
        {
        }
    }
}
