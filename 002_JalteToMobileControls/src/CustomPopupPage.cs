/*
 * Builds a page whose content is a two-row grid: a close button in an auto-sized top row, and a
 * host for the caller's view in the row below. The parameterless constructor creates the grid and
 * applies the full-screen layout. The second constructor runs it first, then stores the navigation
 * service and applies content, layout mode, button visibility and an optional backdrop color
 * through the public setters. Setting IsFullScreen re-runs UpdateLayout, which switches between a
 * grid that fills the page and a centred, margined grid on a tinted page.
 */
using System;
using System.Windows.Input;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    /// <summary>
    /// Modal page that hosts a view full screen or centred, with an optional close button that goes back
    /// </summary>
    public class CustomPopupPage : ContentPage
    {
        #region Private fields
        /// <summary>
        /// Set only by the second constructor. When it is null, closing pops the modal stack
        /// directly.
        /// </summary>
        private readonly INavigationService _navigationService;
        private readonly Grid _container;
        private readonly ContentView _contentHost;
        private readonly Button _closeButton;
        private View _mainContent;
        private bool _isFullScreen = true;
        private bool _isCloseButtonVisible = true;
        #endregion

        #region Public properties
        /// <summary>
        /// The setter places the view in the row-1 host, replacing any view shown before.
        /// </summary>
        public View MainContent
        {
            get => _mainContent;
            set
            {
                _mainContent = value;
                _contentHost.Content = value;
            }
        }

        public bool IsFullScreen
        {
            get => _isFullScreen;
            set
            {
                _isFullScreen = value;
                UpdateLayout();
            }
        }

        /// <summary>
        /// Only toggles the button's visibility; the grid keeps both of its rows.
        /// </summary>
        public bool IsCloseButtonVisible
        {
            get => _isCloseButtonVisible;
            set
            {
                _isCloseButtonVisible = value;
                _closeButton.IsVisible = value;
            }
        }

        /// <summary>
        /// Goes back through the navigation service when one was given, or else pops the top modal
        /// page. Any failure is shown to the user rather than thrown.
        /// </summary>
        public ICommand CommandClose => new Command(async () =>
        {
            try
            {
                if (_navigationService != null)
                {
                    await _navigationService.GoBackAsync();
                }
                else
                {
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        });
        #endregion

        #region Constructor
        public CustomPopupPage()
        {
            try
            {
                _closeButton = new Button
                {
                    Text = "\U000F0156",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Command = CommandClose
                };
                // Set as a dynamic resource, so the button follows later changes to the ButtonFont
                // style.
                _closeButton.SetDynamicResource(StyleProperty, "ButtonFont");

                _contentHost = new ContentView();
                // Row 1 is the star row, so the hosted view gets all the height left after the
                // button's row.
                Grid.SetRow(_contentHost, 1);

                _container = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    Children = { _closeButton, _contentHost }
                };
                _container.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");

                Content = _container;
                // Applies the full-screen layout once, because _isFullScreen starts true and no
                // setter has run yet.
                UpdateLayout();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public CustomPopupPage(View content, INavigationService navigationService, bool isFullScreen, bool isCloseVisible, Color? backgroundColor) : this()
        {
            try
            {
                _navigationService = navigationService;
                MainContent = content;
                IsFullScreen = isFullScreen;
                IsCloseButtonVisible = isCloseVisible;

                if (backgroundColor.HasValue)
                {
                    // Assigning a local value here takes over from the PageBackgroundColor
                    // resource set on the grid in the parameterless constructor.
                    _container.BackgroundColor = backgroundColor.Value;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region Private Functions
        private void UpdateLayout()
        {
            if (IsFullScreen)
            {
                // The hosted view fills the page
                _container.HorizontalOptions = LayoutOptions.Fill;
                _container.VerticalOptions = LayoutOptions.Fill;
                _container.Margin = 0;
                BackgroundColor = Color.Default;
            }
            else
            {
                // The hosted view sits centred on a dimmed backdrop
                _container.HorizontalOptions = LayoutOptions.Center;
                _container.VerticalOptions = LayoutOptions.Center;
                _container.Margin = 20;
                BackgroundColor = Color.FromHex("#4B000000");
            }
        }
        #endregion
    }
}
