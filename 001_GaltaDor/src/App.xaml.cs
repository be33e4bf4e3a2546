/*
 * Sets up the app at launch from values given by the platform head, then builds the views for
 * transaction rows in code. The constructor fills the shared settings service with the tenant,
 * module flags and legal URLs, and applies a theme. It registers a data template that calls
 * CreateTransactionItemView for each row, reopens the member database when a non-guest session is
 * still stored, and starts navigation. Any exception during setup goes to ExceptionHandler instead
 * of ending the launch.
 */
using System;
using Xamarin.Forms;
using JalteTo.Mobile.Core.Base;
using Xamarin.Forms.Xaml;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using GaltaDor.LocalDatabases;
using GaltaDor.Services;
using GaltaDor.ViewModels;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace GaltaDor
{
    public partial class App : BaseApp
    {
        #region Properties

        /// <summary>
        /// Static and shared app-wide; the constructor assigns it, so code reading it before the
        /// App is built sees null.
        /// </summary>
        public static ISettingsService SettingsService { get; set; }

        /// <summary>
        /// The signed-in member's database; null for a guest or when nobody is signed in.
        /// </summary>
        public static MainDatabase LocalDatabase { get; set; }

        /// <summary>
        /// Falls back to 0 when SettingsService has not been set yet.
        /// </summary>
        public override int UserID => SettingsService?.LoyaltyMemberID ?? 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Called by the platform head with the theme name, the tenant GUID, the logo image, an
        /// unused string and the two module flags.
        /// </summary>
        public App(string themeName, string tenantGuid, string logo, string fourth, bool isModuleLoyalty, bool isModuleBcard)
        {
            try
            {
                // Runs first so that the XAML resources, including the DateTimeOffsetConverter
                // used later by the row template, are loaded before anything reads Resources.
                InitializeComponent();

                // The settings must be resolved and filled before the theme step below, because
                // LoadCurrentTheme works from SelectedThemeName.
                SettingsService = ViewModelLocator.Resolve<ISettingsService>();
                SettingsService.TenantGUID = tenantGuid;
                SettingsService.IsModuleLoyalty = isModuleLoyalty;
                SettingsService.IsModuleBcard = isModuleBcard;
                SettingsService.UrlTermsAndConditions = Definitions.UrlTermsAndConditions;
                SettingsService.UrlPrivacyPolicy = Definitions.UrlPrivacyPolicy;

                // The given theme applies until the user picks another one.
                if (SettingsService.SelectedThemeName == "")
                {
                    SettingsService.SelectedThemeName = themeName;
                }
                // Runs on every launch, so a theme the user chose earlier and kept in settings is
                // applied again.
                ViewModelLocator.Resolve<IThemeService>().LoadCurrentTheme();

                // The template stores a factory rather than one view, so each list row gets its
                // own grid from CreateTransactionItemView.
                Resources["TransactionDataTemplate"] = new DataTemplate(CreateTransactionItemView);

                // A member still signed in from an earlier run gets the local database back.
                if (SettingsService.IsLoggedIn && !SettingsService.IsGuestUser)
                {
                    // A guest, or a launch with no stored session, leaves LocalDatabase null.
                    LocalDatabase = new MainDatabase();
                }

                ViewModelLocator.Resolve<INavigationService>().InitializeAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        /// <summary>
        /// Builds one row as a three-column grid: a round icon, a stack of outlet, transaction and
        /// date lines, and the amount. A separator fills the second row. Every value comes from
        /// bindings on the row's item, and font sizes come from dynamic resources, so a change of
        /// theme reaches rows that already exist.
        /// </summary>
        internal View CreateTransactionItemView()
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 20d
            };

            var icon = new Image { Aspect = Aspect.AspectFill };
            icon.SetBinding(Image.SourceProperty, "OutletIconUrl");

            // A 50 by 50 frame with corner radius 25 clips the icon to a circle; it stays in
            // column 0 and row 0 by default.
            var iconFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 50d,
                WidthRequest = 50d,
                CornerRadius = 25f,
                Padding = new Thickness(0d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = icon
            };
            grid.Children.Add(iconFrame);

            var details = new StackLayout { Spacing = 0d };
            Grid.SetColumn(details, 1);

            var outletLabel = new Label { FontAttributes = FontAttributes.Bold };
            outletLabel.SetBinding(Label.TextProperty, "OutletDescription");
            outletLabel.SetDynamicResource(Label.FontSizeProperty, "MediumSize");
            details.Children.Add(outletLabel);

            var transactionNoSpan = new Span();
            transactionNoSpan.SetBinding(Span.TextProperty, "TransactionNo");
            var invoiceAmountSpan = new Span();
            invoiceAmountSpan.SetBinding(Span.TextProperty, "DisplayInvoiceAmount");

            var formattedText = new FormattedString();
            formattedText.Spans.Add(transactionNoSpan);
            // Joins the two bound values on one line, for example a transaction number and an
            // invoice amount shown as "TransactionNo | DisplayInvoiceAmount".
            formattedText.Spans.Add(new Span { Text = " | " });
            formattedText.Spans.Add(invoiceAmountSpan);

            var transactionLabel = new Label();
            transactionLabel.SetDynamicResource(Label.FontSizeProperty, "LittleSize");
            transactionLabel.FormattedText = formattedText;
            details.Children.Add(transactionLabel);

            var dateLabel = new Label();
            // The converter is looked up in the app resources each time a row is built, so it must
            // be present by then. The "1" is passed to it as it stands.
            dateLabel.SetBinding(Label.TextProperty, new Binding(
                "TransactionDate",
                converter: (IValueConverter)Resources["DateTimeOffsetConverter"],
                converterParameter: "1"));
            dateLabel.SetDynamicResource(Label.FontSizeProperty, "LittleSize");
            details.Children.Add(dateLabel);

            grid.Children.Add(details);

            var amountLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(amountLabel, 2);
            amountLabel.SetBinding(Label.TextProperty, "DisplayAmount");
            // Both the text and its colour are bound, so the item decides how each amount looks.
            amountLabel.SetBinding(Label.TextColorProperty, "AmountColor");
            amountLabel.SetDynamicResource(Label.FontSizeProperty, "MediumSize");
            grid.Children.Add(amountLabel);

            var separator = new BoxView
            {
                HeightRequest = 0.5,
                Margin = new Thickness(0d, 10d)
            };
            // Row 1 with a span of 3 places the line under all three columns.
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 3);
            separator.SetDynamicResource(BoxView.ColorProperty, "LabelColor");
            grid.Children.Add(separator);

            return grid;
        }
    }

}
