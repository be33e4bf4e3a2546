// Stand-in for the NuGet package Xamarin.CommunityToolkit: Xamarin.CommunityToolkit.UI.Views.TabView.
// All tab items stay children of the view (so their bindings and resources resolve); only the item at
// SelectedIndex is visible. The tab strip is not drawn: the phone switches tabs by setting SelectedIndex.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        #region Fields

        private readonly Grid _itemsHost;

        #endregion

        #region Bindable properties

        public static readonly BindableProperty TabIndicatorColorProperty = BindableProperty.Create(
            nameof(TabIndicatorColor), typeof(Color), typeof(TabView), Color.Default);

        public static readonly BindableProperty TabStripBackgroundColorProperty = BindableProperty.Create(
            nameof(TabStripBackgroundColor), typeof(Color), typeof(TabView), Color.Default);

        /// <summary>
        /// A change of index only updates each item's IsSelected and IsVisible; the toolkit's
        /// TabView also raises a SelectionChanged event, which this class does not have.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(TabView), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((TabView)bindable).UpdateSelection());

        public static readonly BindableProperty IsTabStripVisibleProperty = BindableProperty.Create(
            nameof(IsTabStripVisible), typeof(bool), typeof(TabView), true);

        /// <summary>
        /// Only stored: nothing here swipes, while the toolkit lets the user swipe between tabs
        /// when this is true.
        /// </summary>
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(
            nameof(IsSwipeEnabled), typeof(bool), typeof(TabView), true);

        public Color TabIndicatorColor
        {
            get => (Color)GetValue(TabIndicatorColorProperty);
            set => SetValue(TabIndicatorColorProperty, value);
        }

        public Color TabStripBackgroundColor
        {
            get => (Color)GetValue(TabStripBackgroundColorProperty);
            set => SetValue(TabStripBackgroundColorProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool IsTabStripVisible
        {
            get => (bool)GetValue(IsTabStripVisibleProperty);
            set => SetValue(IsTabStripVisibleProperty, value);
        }

        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        #endregion

        #region Properties

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        #endregion

        #region Constructors

        public TabView()
        {
            _itemsHost = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Content = _itemsHost;
            TabItems.CollectionChanged += OnTabItemsChanged;
        }

        #endregion

        #region Methods

        private void OnTabItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _itemsHost.Children.Clear();
            foreach (TabViewItem item in TabItems)
                _itemsHost.Children.Add(item);

            // Like the toolkit: the first tab is selected once there are tabs and none is.
            if (SelectedIndex < 0 && TabItems.Count > 0)
                SelectedIndex = 0;
            else
                UpdateSelection();
        }

        private void UpdateSelection()
        {
            for (int i = 0; i < TabItems.Count; i++)
            {
                TabItems[i].IsSelected = i == SelectedIndex;
                TabItems[i].IsVisible = i == SelectedIndex;
            }
        }

        #endregion
    }
}
