/*
 * Loads outlets from the outlet service while the internet is available, sorts them by description
 * and shows them both as a list and as map pins. SelectedTabIndex switches between the list (0)
 * and the map (1). Assigning Outlets rebuilds OutletPins, so the pins follow the latest non-null
 * list. Picking an outlet in the list opens an action sheet to visit its website, centre the map
 * on it or start navigation; tapping a pin's info starts navigation directly. A reload is
 * attempted on construction and on each connectivity change.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using System;
using System.Linq;
using System.Windows.Input;
using GaltaDor.CustomMap;
using GaltaDor.Models;
using GaltaDor.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace GaltaDor.ViewModels
{
    public class OutletViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Backing list of outlets; the setter also derives the pin list from it.
        /// </summary>
        private List<Outlet> _outlets;
        public List<Outlet> Outlets
        {
            get
            {
                return _outlets;
            }
            set
            {
                try
                {
                    _outlets = value;
                    // A null list leaves the previous OutletPins in place; any non-null list, even
                    // an empty one, replaces them.
                    if (value != null)
                    {
                        List<CustomMapPin> pins = new List<CustomMapPin>();
                        // an outlet without GPS location gets no pin (Position.Value would throw)
                        foreach (Outlet item in value.Where(x => x.Position != null))
                        {
                            CustomMapPin pin = new CustomMapPin()
                            {
                                Address = item.Address,
                                Label = item.Description,
                                Position = item.Position.Value,
                                Tag = item.GUID
                            };

                            // Without a MapPinImage the pin's Icon is left unset.
                            if (!string.IsNullOrEmpty(item.MapPinImage))
                            {
                                // FromBundle loads the image by name from the app's bundled
                                // resources.
                                pin.Icon = BitmapDescriptorFactory.FromBundle(item.MapPinImage);
                            }

                            pins.Add(pin);
                        }

                        // Assigning through the property raises the change notification for
                        // OutletPins, so bound map views receive the new pins.
                        OutletPins = new List<CustomMapPin>(pins);
                    }

                    OnPropertyChanged(nameof(Outlets));
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        private List<CustomMapPin> _outletPins;
        public List<CustomMapPin> OutletPins
        {
            get
            {
                return _outletPins;
            }
            set
            {
                _outletPins = value;
                OnPropertyChanged(nameof(OutletPins));
            }
        }

        private Outlet _selectedOutlet;
        public Outlet SelectedOutlet
        {
            get
            {
                return _selectedOutlet;
            }
            set
            {
                _selectedOutlet = value;
                OnPropertyChanged(nameof(SelectedOutlet));
            }
        }

        private int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public IOutletService OutletService { get; }

        #endregion



        #region Commands

        /// <summary>
        /// The outlet to act on is read from SelectedOutlet, which is bound to the list's
        /// selection, not from a command parameter.
        /// </summary>
        public ICommand CommandOutletSelected { get { return new Command(() => OutletSelected()); } }

        /// <summary>
        /// CurrentCameraPosition and CurrentCameraZoomLevel are set by the ViewOnMap action to
        /// focus the map on one outlet.
        /// </summary>
        private Position _currentCameraPosition;
        public Position CurrentCameraPosition
        {
            get
            {
                return _currentCameraPosition;
            }
            set
            {
                _currentCameraPosition = value;
                OnPropertyChanged(nameof(CurrentCameraPosition));
            }
        }

        private double _currentCameraZoomLevel;
        public double CurrentCameraZoomLevel
        {
            get
            {
                return _currentCameraZoomLevel;
            }
            set
            {
                _currentCameraZoomLevel = value;
                OnPropertyChanged(nameof(CurrentCameraZoomLevel));
            }
        }

        /// <summary>
        /// Tab indices are 0 for the list and 1 for the map, matching what the ViewOnMap action
        /// sets.
        /// </summary>
        public ICommand CommandShowMap { get { return new Command(() => SelectedTabIndex = 1); } }
        public ICommand CommandShowList { get { return new Command(() => SelectedTabIndex = 0); } }

        /// <summary>
        /// The pin is passed in as the command parameter, and its Position is used directly for
        /// navigation.
        /// </summary>
        public ICommand CommandOutletPinInfoTapped { get { return new Command<CustomMapPin>((param) => OnOutletPinInfoTapped(param)); } }

        private Pin _selectedOutletPin;
        #endregion

        #region Constructors

        public OutletViewModel(INavigationService navigationService, IOutletService outletService) : base(navigationService)
        {
            try
            {
                SelectedTabIndex = 0;
                OutletService = outletService;

                // LoadOutlets is async void, so the constructor returns before any outlets arrive.
                LoadOutlets();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region EventHandlers

        public async void LoadOutlets()
        {
            // ViewModelBase's constructor runs OnConnectivityChanged before OutletService is set.
            if (IsBusy || OutletService == null || !Functions.IsInternetAvailable(false))
                return;

            try
            {
                IsLoading = true;

                // Setting an empty list first empties both the list and the pins while the request
                // runs; a failed or null response leaves them empty.
                Outlets = new List<Outlet>();

                List<Outlet> outlets = await OutletService.GetItemsLiveAsync(true);

                if (outlets != null)
                {
                    // Example: descriptions "Beta" and "Alpha" are shown as "Alpha", "Beta".
                    // Assigning through the property also rebuilds the pins from the sorted list.
                    Outlets = outlets.OrderBy(x => x.Description).ToList();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void OutletSelected()
        {
            try
            {
                // IsBusy is only checked here and never set in this method; IsLoading is the flag
                // raised while the sheet is open.
                if (IsBusy || SelectedOutlet == null)
                    return;

                IsLoading = true;

                Outlet outlet = SelectedOutlet;

                // The outlet is copied to a local before SelectedOutlet is cleared, so the actions
                // below still have it.
                SelectedOutlet = null;
                var actions = new List<string>();
                actions.Add(Translator.Translate("VisitWebsite"));
                actions.Add(Translator.Translate("ViewOnMap"));
                actions.Add(Translator.Translate("OpenNavigation"));

                // A null answer ends here, and the finally still clears IsLoading. An answer that
                // matches none of the three labels falls through every branch and does nothing.
                string result = await CoreMessageDialog.ActionSheetAsync("", Translator.Translate("Cancel"), null, actions.ToArray());

                if (result == null)
                    return;

                // The answer is matched back against the translated labels, so each branch
                // translates its key again; both sides must use the same keys to match.
                string selected = actions.Where(x => x == result).FirstOrDefault();

                if (selected == Translator.Translate("VisitWebsite"))
                {
                    if (!string.IsNullOrEmpty(outlet.WebsiteUrl))
                    {
                        await Xamarin.Essentials.Browser.OpenAsync(outlet.WebsiteUrl);
                    }
                    else
                    {
                        CoreMessageDialog.Show(Translator.Translate("NoWebsiteForOutlet"), "", "OK");
                    }
                }
                else if (selected == Translator.Translate("ViewOnMap"))
                {
                    if (outlet.Position != null)
                    {
                        // Switching to tab 1 shows the map, and the camera zoom and position are
                        // then set to focus on this outlet.
                        SelectedTabIndex = 1;
                        CurrentCameraZoomLevel = Definitions.MapZoomLevelPinFocus;
                        CurrentCameraPosition = outlet.Position.Value;
                    }
                    else
                    {
                        CoreMessageDialog.Show(Translator.Translate("NoGpsForOutlet"), "", "OK");
                    }
                }
                else if (selected == Translator.Translate("OpenNavigation"))
                {
                    if (outlet.Position != null)
                    {
                        await Functions.OpenMapAsync(outlet.Position.Value.Latitude, outlet.Position.Value.Longitude);
                    }
                    else
                    {
                        CoreMessageDialog.Show(Translator.Translate("NoGpsForOutlet"), "", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void OnOutletPinInfoTapped(CustomMapPin param)
        {
            try
            {
                // The pin's own position is used; pins are built only for outlets that have a
                // Position.
                await Functions.OpenMapAsync(param.Position.Latitude, param.Position.Longitude);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region Overrides
        public override void OnConnectivityChanged(NetworkAccess networkAccess)
        {
            try
            {
                base.OnConnectivityChanged(networkAccess);

                // Each connectivity change attempts a reload; LoadOutlets returns early while
                // offline, busy or before OutletService is set.
                LoadOutlets();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
    }
}
