/*
 * Extends the Google Maps view for Xamarin.Forms with bindable properties so a view model can
 * drive it. Setting FocusPosition moves the camera to that point at DefaultZoomLevel, and
 * assigning PolylineSource replaces every line drawn on the map. Pin selection and info-window
 * taps are forwarded to bound ICommands, and RecalculateRoute runs a bound command on request. The
 * constructor sets the starting camera, plain defaults and a style read from an embedded JSON
 * resource, then subscribes the two pin handlers. The property-changed callbacks are static and
 * reach their map through the bindable argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Input;


using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace GaltaDor.CustomMap
{
    [XamlCompilation(XamlCompilationOptions.Compile), DesignTimeVisible(true)]
    public class CustomMap : Xamarin.Forms.GoogleMaps.Map
    {

        public bool IsPositionFocusUnlocked { get; set; }

        public bool IsMapReady { get; private set; }

        /// <summary>
        /// Both are two-way, so a value changed on the map side flows back to the bound source.
        /// IsNavigationMode starts false and ZoomInMeters starts at 3000, and the constructor sets
        /// both values again.
        /// </summary>
        public static BindableProperty IsNavigationModeProperty = BindableProperty.Create(nameof(IsNavigationMode), typeof(bool), typeof(CustomMap), false, BindingMode.TwoWay);
        public static BindableProperty ZoomInMetersProperty = BindableProperty.Create(nameof(ZoomInMeters), typeof(int), typeof(CustomMap), 3000, BindingMode.TwoWay);

        public bool IsNavigationMode
        {
            get { return (bool)GetValue(IsNavigationModeProperty); }
            set
            {
                SetValue(IsNavigationModeProperty, value);
            }
        }

        public int ZoomInMeters
        {
            get { return (int)GetValue(ZoomInMetersProperty); }
            set { SetValue(ZoomInMetersProperty, value); }
        }

        /// <summary>
        /// The zoom level for this class's camera moves: the constructor builds the first camera
        /// from it, and FocusPositionPropertyChanged zooms to it. Changing it moves nothing by
        /// itself; the new level is used at the next FocusPosition move.
        /// </summary>
        public static BindableProperty DefaultZoomLevelProperty = BindableProperty.Create(nameof(DefaultZoomLevel), typeof(double), typeof(CustomMap), 10.0, BindingMode.TwoWay, null, OnDefaultZoomPropertyChanged);

        private static void OnDefaultZoomPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {

        }

        public double DefaultZoomLevel
        {
            get { return (double)GetValue(DefaultZoomLevelProperty); }
            set
            {
                SetValue(DefaultZoomLevelProperty, value);
            }
        }

        /// <summary>
        /// One-way from the source to the map: a bound view model moves the camera by setting this,
        /// and nothing in this class writes it back.
        /// </summary>
        public static BindableProperty FocusPositionProperty = BindableProperty.Create(nameof(FocusPosition), typeof(Position), typeof(CustomMap), null, BindingMode.OneWay, propertyChanged: FocusPositionPropertyChanged);

        private static void FocusPositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (bindable != null)
                {
                    CustomMap mapView = bindable as CustomMap;
                    if (mapView != null)
                    {
                        // Anything that is not a Position, null included, leaves the camera where
                        // it is.
                        if (newValue != null && newValue is Position)
                        {
                            Position position = (Position)newValue;
                            try
                            {
                                // Exact comparison with the current camera target, so setting the
                                // point already shown does not re-zoom. For example, 52.1, 4.3
                                // while the camera sits at 52.1, 4.3 does nothing, but 52.1, 4.31
                                // moves the camera and zooms it to DefaultZoomLevel.
                                if (position.Latitude != mapView.CameraPosition.Target.Latitude || position.Longitude != mapView.CameraPosition.Target.Longitude)
                                {
                                    // Errors from the move are logged through ExceptionHandler
                                    // rather than raised to the code that set the property.
                                    mapView.MoveCamera(CameraUpdateFactory.NewPositionZoom(new Position(position.Latitude, position.Longitude), mapView.DefaultZoomLevel));
                                }
                            }
                            catch (Exception ex) { JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex); }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Latitude and longitude position to focus the center part of the map view.
        /// </summary>
        public Position FocusPosition
        {
            get { return (Position)GetValue(FocusPositionProperty); }
            set { SetValue(FocusPositionProperty, value); }
        }

        /// <summary>
        /// The three commands are one-way inputs; the map only reads them when a route request, pin
        /// selection or info-window tap needs running.
        /// </summary>
        public static BindableProperty RecalculateRouteCommandProperty = BindableProperty.Create(nameof(RecalculateRouteCommand), typeof(Xamarin.Forms.Command), typeof(CustomMap), default, BindingMode.OneWay);
        public static BindableProperty CommandSelectedPinChangedProperty = BindableProperty.Create(nameof(CommandSelectedPinChanged), typeof(ICommand), typeof(CustomMap), default, BindingMode.OneWay);
        public static BindableProperty CommandPinInfoTappedProperty = BindableProperty.Create(nameof(CommandPinInfoTapped), typeof(ICommand), typeof(CustomMap), default, BindingMode.OneWay);

        public static BindableProperty PolylineSourceProperty = BindableProperty.Create(nameof(PolylineSource), typeof(IEnumerable<CustomMapPolyline>), typeof(CustomMap), default, BindingMode.OneWay, propertyChanged: OnPolylineSourceChanged);

        /// <summary>
        /// Runs only when a different sequence is assigned, because a bindable property raises no
        /// change for the same value, so adding items to a sequence already set redraws nothing. A
        /// null value keeps whatever lines are on the map.
        /// </summary>
        private static void OnPolylineSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (bindable != null)
                {
                    CustomMap mapView = bindable as CustomMap;
                    if (mapView != null)
                    {
                        if (newValue != null)
                        {
                            var polylines = newValue as IEnumerable<CustomMapPolyline>;

                            if (polylines != null)
                            {
                                //replace existing polylines
                                mapView.Polylines.Clear();

                                // Each wrapper contributes its Polyline object, so three
                                // CustomMapPolyline items give exactly three lines. Lines added to
                                // Polylines by other code are cleared along with the rest.
                                foreach (CustomMapPolyline polyline in polylines)
                                {
                                    mapView.Polylines.Add(polyline.Polyline);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// List of CustomMapPolyline to display
        /// </summary>
        public IEnumerable<CustomMapPolyline> PolylineSource
        {
            get { return (IEnumerable<CustomMapPolyline>)GetValue(PolylineSourceProperty); }
            set { SetValue(PolylineSourceProperty, value); }
        }

        public static BindableProperty HideZoomControlsProperty = BindableProperty.Create(nameof(HideZoomControls), typeof(bool), typeof(CustomMap), false, BindingMode.OneWay);

        public bool HideZoomControls
        {
            get { return (bool)GetValue(HideZoomControlsProperty); }
            set { SetValue(HideZoomControlsProperty, value); }
        }

        public Command RecalculateRouteCommand
        {
            get { return (Command)GetValue(RecalculateRouteCommandProperty); }
            set { SetValue(RecalculateRouteCommandProperty, value); }
        }

        public System.Windows.Input.ICommand CommandSelectedPinChanged
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandSelectedPinChangedProperty); }
            set { SetValue(CommandSelectedPinChangedProperty, value); }
        }

        public System.Windows.Input.ICommand CommandPinInfoTapped
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandPinInfoTappedProperty); }
            set { SetValue(CommandPinInfoTappedProperty, value); }

        }

        public bool ShowTraffic { get; set; }

        public bool IsClusteringEnabled { get; set; }

        /// <summary>
        /// Runs with default bindable values, so the first camera uses zoom 10.0 around
        /// Definitions.DefaultMapFocusLocation, and a level bound later does not change that first
        /// view. A failure here goes to HandleException, and the steps after it, including the
        /// handler subscriptions, are skipped.
        /// </summary>
        public CustomMap()
        {
            try
            {
                InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(
                new CameraPosition(
                    new Position(
                        Definitions.DefaultMapFocusLocation.Latitude,
                        Definitions.DefaultMapFocusLocation.Longitude),
                    DefaultZoomLevel));

                IsClusteringEnabled = false;
                MapType = MapType.Street;
                ShowTraffic = false;
                MinimumHeightRequest = 100;
                MinimumWidthRequest = 100;

                IsNavigationMode = false;

                IsMapReady = false;

                ZoomInMeters = 3000;

                AddMapStyle();

                // Removing before adding keeps exactly one subscription for each handler.
                SelectedPinChanged -= CustomMap_SelectedPinChanged;
                SelectedPinChanged += CustomMap_SelectedPinChanged;

                InfoWindowClicked -= CustomMap_InfoWindowClicked;
                InfoWindowClicked += CustomMap_InfoWindowClicked;
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Passes the tapped pin to CommandPinInfoTapped. If the command refuses the pin but
        /// accepts null, it runs with null instead; if it refuses both, nothing happens.
        /// </summary>
        private void CustomMap_InfoWindowClicked(object sender, InfoWindowClickedEventArgs e)
        {
            try
            {
                if (CommandPinInfoTapped != null)
                {
                    if (CommandPinInfoTapped.CanExecute(e.Pin))
                    {
                        CommandPinInfoTapped.Execute(e.Pin);
                    }
                    else if (CommandPinInfoTapped.CanExecute(null))
                    {
                        CommandPinInfoTapped.Execute(null);
                    }
                }

            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Same fallback as CustomMap_InfoWindowClicked, with the newly selected pin tried as the
        /// parameter first.
        /// </summary>
        private void CustomMap_SelectedPinChanged(object sender, SelectedPinChangedEventArgs e)
        {
            try
            {
                if (CommandSelectedPinChanged != null)
                {
                    if (CommandSelectedPinChanged.CanExecute(e.SelectedPin))
                    {
                        CommandSelectedPinChanged.Execute(e.SelectedPin);
                    }
                    else if (CommandSelectedPinChanged.CanExecute(null))
                    {
                        CommandSelectedPinChanged.Execute(null);
                    }
                }

            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Lets the page ask for a new route without knowing the view model. The bound command runs
        /// with a null parameter when CanExecute allows it, and unlike the pin handlers, errors go
        /// back to the caller.
        /// </summary>
        public void RecalculateRoute()
        {
            try
            {
                if (RecalculateRouteCommand != null)
                {
                    if (RecalculateRouteCommand.CanExecute(null))
                    {
                        RecalculateRouteCommand.Execute(null);
                    }
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the embedded resource GaltaDor.mapstyle.json from the assembly holding CustomMap
        /// and applies it as the map style. If the resource is absent, the stream is null and the
        /// StreamReader constructor throws; the error then goes to HandleException, and the map
        /// keeps its default style.
        /// </summary>
        private void AddMapStyle()
        {
            try
            {
                var assembly = typeof(CustomMap).GetTypeInfo().Assembly;
                var stream = assembly.GetManifestResourceStream("GaltaDor.mapstyle.json");

                string json;
                using (var reader = new StreamReader(stream))
                {
                    json = reader.ReadToEnd();
                }

                this.MapStyle = MapStyle.FromJson(json);
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }

    }

}
