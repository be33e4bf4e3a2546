// Stand-in for the NuGet package Xamarin.Forms.GoogleMaps: Xamarin.Forms.GoogleMaps.Map.
// No tiles are drawn: the view holds its pins (also made from ItemsSource through ItemTemplate), polylines,
// map type and style, and a camera position that InitialCameraUpdate and MoveCamera really change.
// The platform (here the phone stand-in) selects a pin with SelectedPin and taps an info window with SendInfoWindowClicked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        #region Fields

        private readonly List<Pin> _itemsSourcePins = new List<Pin>();
        private bool _cameraMoved;

        #endregion

        #region Bindable properties

        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(
            nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty MapStyleProperty = BindableProperty.Create(
            nameof(MapStyle), typeof(MapStyle), typeof(Map), default(MapStyle));

        public static readonly BindableProperty InitialCameraUpdateProperty = BindableProperty.Create(
            nameof(InitialCameraUpdate), typeof(CameraUpdate), typeof(Map),
            CameraUpdateFactory.NewPositionZoom(new Position(41.89, 12.49), 10),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).OnInitialCameraUpdateChanged((CameraUpdate)newValue));

        private static readonly BindablePropertyKey CameraPositionPropertyKey = BindableProperty.CreateReadOnly(
            nameof(CameraPosition), typeof(CameraPosition), typeof(Map), default(CameraPosition),
            defaultValueCreator: bindable => ((Map)bindable).InitialCameraUpdate.ApplyTo(null));

        public static readonly BindableProperty CameraPositionProperty = CameraPositionPropertyKey.BindableProperty;

        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(
            nameof(SelectedPin), typeof(Pin), typeof(Map), default(Pin), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((Map)bindable).SelectedPinChanged?.Invoke(bindable, new SelectedPinChangedEventArgs((Pin)newValue)));

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(Map), default(IEnumerable),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).CreatePinsFromItems());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), default(DataTemplate),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).CreatePinsFromItems());

        #endregion

        #region Properties

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public MapStyle MapStyle
        {
            get => (MapStyle)GetValue(MapStyleProperty);
            set => SetValue(MapStyleProperty, value);
        }

        public CameraUpdate InitialCameraUpdate
        {
            get => (CameraUpdate)GetValue(InitialCameraUpdateProperty);
            set => SetValue(InitialCameraUpdateProperty, value);
        }

        public CameraPosition CameraPosition
        {
            get => (CameraPosition)GetValue(CameraPositionProperty);
            private set => SetValue(CameraPositionPropertyKey, value);
        }

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IList<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();

        #endregion

        #region Events

        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        #endregion

        #region Methods

        /// <summary>Moves the camera at once; CameraPosition takes the new target and zoom.</summary>
        public void MoveCamera(CameraUpdate cameraUpdate)
        {
            _cameraMoved = true;
            CameraPosition = cameraUpdate.ApplyTo(CameraPosition);
        }

        /// <summary>What the platform calls when the user taps a pin's info window.</summary>
        public void SendInfoWindowClicked(Pin pin)
        {
            InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
        }

        private void OnInitialCameraUpdateChanged(CameraUpdate cameraUpdate)
        {
            // The map here is ready at once, so the initial camera applies until the camera has been moved.
            if (!_cameraMoved && cameraUpdate != null)
                CameraPosition = cameraUpdate.ApplyTo(CameraPosition);
        }

        /// <summary>
        /// This stub rebuilds the pins only when ItemsSource or ItemTemplate itself is replaced.
        /// Items added to or removed from an ObservableCollection source leave Pins unchanged,
        /// whereas the package follows CollectionChanged. Only pins made here are removed, so pins
        /// added to Pins directly stay.
        /// </summary>
        private void CreatePinsFromItems()
        {
            foreach (Pin pin in _itemsSourcePins)
                Pins.Remove(pin);
            _itemsSourcePins.Clear();

            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (object item in ItemsSource)
            {
                DataTemplate template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                if (template?.CreateContent() is Pin pin)
                {
                    pin.BindingContext = item;
                    _itemsSourcePins.Add(pin);
                    Pins.Add(pin);
                }
            }
        }

        #endregion
    }
}
