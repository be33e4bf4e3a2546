// Stand-in for the NuGet package Xamarin.CommunityToolkit: Xamarin.CommunityToolkit.UI.Views.TabViewItem,
// one tab of a TabView: its header (Text, TextColor, FontAttributesSelected) and its Content.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class TabViewItem : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// Text, TextColor and FontAttributesSelected are only stored, since no header is drawn; in
        /// the toolkit they style the tab header, and FontAttributesSelected applies while the tab
        /// is selected.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(TabViewItem), string.Empty);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty FontAttributesSelectedProperty = BindableProperty.Create(
            nameof(FontAttributesSelected), typeof(FontAttributes), typeof(TabViewItem), FontAttributes.None);

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            nameof(IsSelected), typeof(bool), typeof(TabViewItem), false);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public FontAttributes FontAttributesSelected
        {
            get => (FontAttributes)GetValue(FontAttributesSelectedProperty);
            set => SetValue(FontAttributesSelectedProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        #endregion
    }
}
