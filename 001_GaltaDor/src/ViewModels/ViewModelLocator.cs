/*
 * Holds the app's TinyIoC container, from which views, view models and static helpers obtain
 * instances. The static constructor registers every listed view-model type as a singleton and maps
 * each service interface to its implementation before any member of the class is used. Views opt
 * in through the AutoWireViewModel attached property, whose change handler derives the view-model
 * type from the view's full name and sets an instance as the binding context. CleanupAllViewModels
 * replaces the singleton registrations so the next resolve builds fresh view models, and most
 * members log failures and then rethrow them.
 */
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TinyIoC;
using Xamarin.Forms;
using JalteTo.Mobile.Core.Exceptions;
using GaltaDor.Services;

namespace GaltaDor.ViewModels
{
    public static class ViewModelLocator
    {
        //Store a list of types to be use by the clean up
        private static List<Type> _viewModelList = new List<Type>() { typeof(AboutViewModel)
                                                                        , typeof(AppShellViewModel)
                                                                        , typeof(DatePickerViewModel)
                                                                        , typeof(HomeViewModel)
                                                                        , typeof(LoginViewModel)
                                                                        , typeof(ProfileViewModel)
                                                                        , typeof(ChangePasswordViewModel)
                                                                        , typeof(BarcodeReaderViewModel)
                                                                        , typeof(ChangePinViewModel)
                                                                        , typeof(ProfileQrCodeViewModel)
                                                                        , typeof(AlertListViewModel)
                                                                        , typeof(AlertDetailViewModel)
                                                                        , typeof(TransactionHistoryViewModel)
                                                                        , typeof(SetInitialPinViewModel)
                                                                        , typeof(ForgotPinViewModel)
                                                                        , typeof(OTPViewModel)
                                                                        , typeof(OutletViewModel)
                                                                        , typeof(AccountRemovalRequestViewModel)
                                                                        , typeof(VcardViewModel)
                                                                        , typeof(ContactViewModel)
                                                                        , typeof(ContactDetailViewModel)
                                                                        , typeof(ContactScanResultViewModel)
                                                                        , typeof(PopupLoadingViewModel)
                                                                        , typeof(MediaImageViewModel)
                                                                        , typeof(CameraPictureViewModel)
        };

        /// <summary>
        /// The one container behind every static member. Because it is created in the static
        /// constructor, the first use of any member fills it first.
        /// </summary>
        private static TinyIoCContainer _container;

        /// <summary>
        /// Attached bool property set on a view, usually in XAML; any change to it runs
        /// OnAutoWireViewModelChanged, which assigns the view model.
        /// </summary>
        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), default(bool), propertyChanged: OnAutoWireViewModelChanged);

        public static bool UseMockService { get; set; }

        static ViewModelLocator()
        {
            try
            {
                //Create new instance of container
                _container = new TinyIoCContainer();

                //Register View Models
                foreach (var viewModelType in _viewModelList)
                {
                    // Singleton registration means each view model is built once and then shared
                    // until Cleanup re-registers its type.
                    _container.Register(viewModelType).AsSingleton();
                }

                //Register Services                
                _container.Register<INavigationService, NavigationService>();
                _container.Register<IDialogService, DialogService>();
                _container.Register<IIdentityService, IdentityService>();
                _container.Register<IRequestProvider, RequestProvider>();
                _container.Register<ISettingsService, SettingsService>();
                _container.Register<ILoyaltyMemberSessionService, LoyaltyMemberSessionService>();
                _container.Register<ILoyaltyMemberService, LoyaltyMemberService>();
                _container.Register<IThemeService, ThemeService>();
                _container.Register<IGeolocationService, GeolocationService>();
                _container.Register<IOTPService, OTPService>();
                _container.Register<IMobileNotificationService, MobileNotificationService>();
                _container.Register<IAzureNotificationDeviceInstallationService, AzureNotificationDeviceInstallationService>();
                _container.Register<IPushNotificationActionService, PushNotificationActionService>();
                _container.Register<ICountryService, CountryService>();
                _container.Register<ICityLocationService, CityLocationService>();
                _container.Register<IOutletService, OutletService>();
                _container.Register<IReasonService, ReasonService>();
                _container.Register<IAccountRemovalRequestService, AccountRemovalRequestService>();
                _container.Register<IVcardService, VcardService>();
                _container.Register<IContactService, ContactService>();
                _container.Register<IGenericService, GenericService>();
                _container.Register<IMediaFileMappingService, MediaFileMappingService>();

            }
            catch (Exception exception)
            {
                // A failure is handled rather than thrown, so the type still initializes, but the
                // container holds only the registrations made before the failure.
                ExceptionHandler.HandleException(exception);
            }
        }

        //Returns the automatic wiring setting of the view model
        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            try
            {
                // Reads the attached value from the given view; the property's default is false.
                return (bool)bindable.GetValue(ViewModelLocator.AutoWireViewModelProperty);
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        //Update the automatic wiring setting of the view model
        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            try
            {
                // Setting the value runs the property's change handler, which wires up the view
                // model.
                bindable.SetValue(ViewModelLocator.AutoWireViewModelProperty, value);
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Update the mock service setting
        /// </summary>
        /// <param name="useMockServices"></param>
        public static void UpdateDependencies(bool useMockServices)
        {
            try
            {
                // The net effect is that UseMockService ends up equal to the argument; the inner
                // checks only skip redundant writes.
                if (useMockServices)
                {
                    if (!UseMockService)
                    {
                        UseMockService = true;
                    }
                }
                else
                {
                    if (UseMockService)
                    {
                        UseMockService = false;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        //Changes the injected service for a given interface
        public static void RegisterSingleton<TInterface, T>() where TInterface : class where T : class, TInterface
        {
            try
            {
                // The new registration replaces any earlier one for TInterface, so later Resolve
                // calls return one shared T.
                _container.Register<TInterface, T>().AsSingleton();
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        //Cleans up the viewModels to refresh data - used mainly after login / logout
        public static void CleanupAllViewModels()
        {
            // Every listed type is re-registered as a singleton, so the next Resolve builds a new
            // instance with none of the old state.
            foreach (var viewModelType in _viewModelList)
            {
                Cleanup(viewModelType, true);
            }
        }

        //Return an instance of the view model
        public static T Resolve<T>() where T : class
        {
            try
            {
                // Serves both view models and service interfaces from the same container.
                return _container.Resolve<T>();
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        //Unregisters the type in the container and optionally register it again as a new singleton
        public static void Cleanup(Type cleanupType, bool asSingleton)
        {
            try
            {
                // Unregister returns false when the type had no registration; this is only written
                // to the console, and registration still follows.
                if (!_container.Unregister(cleanupType))
                {
                    Console.WriteLine("Cleanup failed for " + cleanupType.Name);
                }

                //option to resolve new one - used after logout
                if (asSingleton)
                {
                    // With asSingleton false, the type is registered without AsSingleton and keeps
                    // the container's default lifetime.
                    _container.Register(cleanupType).AsSingleton();
                }
                else
                {
                    _container.Register(cleanupType);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        //Automatically instantiates the CLR object that is bound to a BindableObject
        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // Only an Element has a BindingContext, so other bindables are ignored.
                var element = bindable as Element;
                if (element == null)
                {
                    return;
                }

                var viewType = element.GetType();
                // Every ".Views." segment becomes ".ViewModels." and "Model" is appended. For
                // example, "GaltaDor.Views.HomeView" gives "GaltaDor.ViewModels.HomeViewModel, "
                // followed by the view's assembly name.
                var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
                var viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;
                var viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}Model, {1}", viewName, viewAssemblyName);

                // Type.GetType returns null when no such type exists, leaving the view without a
                // binding context.
                var viewModelType = Type.GetType(viewModelName);
                if (viewModelType == null)
                {
                    return;
                }
                // For a type listed above, this returns the shared singleton, so every view of
                // that type binds to the same instance.
                var viewModel = _container.Resolve(viewModelType);
                element.BindingContext = viewModel;
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }
    }
}
