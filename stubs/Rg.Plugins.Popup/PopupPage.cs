// Stand-in for Rg.Plugins.Popup's PopupPage (package Rg.Plugins.Popup): a page shown above the current page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// Called by the platform when the area around the popup is tapped; closes the popup when
        /// OnBackgroundClicked says so.
        /// </summary>
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked() && CloseWhenBackgroundIsClicked)
            {
                _ = Services.PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }
    }
}
