using JalteTo.Mobile.Controls;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Extensions;
using GaltaDor.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactView : ContentPageBase
    {
        public ContactView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            contactView = this;
            StyleId = "contactView";

            var resources = new ResourceDictionary();
            Resources = resources;

            var contactTemplateLoader = new ContactTemplateLoader { root = this };
            var contactTemplate = new DataTemplate(contactTemplateLoader.LoadDataTemplate);
            contactTemplateLoader.parentValues = new object[] { contactTemplate, resources, this };
            resources.Add("contactTemplate", contactTemplate);

            var contactTemplate2Loader = new ContactTemplate2Loader { root = this };
            var contactTemplate2 = new DataTemplate(contactTemplate2Loader.LoadDataTemplate);
            contactTemplate2Loader.parentValues = new object[] { contactTemplate2, resources, this };
            resources.Add("contactTemplate2", contactTemplate2);

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            Shell.SetNavBarIsVisible(this, false);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // Title bar
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var titleLabel = new Label
            {
                Style = (Style)FindResource("PageTitleLabelStyle"),
                Text = Translate("Contacts")
            };
            headerGrid.Children.Add(titleLabel);

            var headerButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Margin = (Thickness)FindResource("PaddingHorizontalMargins")
            };
            Grid.SetColumn(headerButtons, 1);

            var newContactButton = new Button
            {
                Style = (Style)FindResource("CircleButton"),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            newContactButton.SetDynamicResource(Button.TextColorProperty, "LabelColor");
            newContactButton.SetBinding(Button.CommandProperty, "CommandNewContact");
            newContactButton.ImageSource = CreateIcon("\uDB81\uDC15", "ExtraBigSize");
            headerButtons.Children.Add(newContactButton);

            var moreButton = new Button
            {
                Style = (Style)FindResource("CircleButton"),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            moreButton.SetDynamicResource(Button.TextColorProperty, "LabelColor");
            moreButton.SetBinding(Button.CommandProperty, "CommandShowHidePanelMore");
            moreButton.ImageSource = CreateIcon("\uDB80\uDDD9", "ExtraBigSize");
            headerButtons.Children.Add(moreButton);

            headerGrid.Children.Add(headerButtons);
            rootGrid.Children.Add(headerGrid);

            // Search and selection bars
            var barsGrid = new Grid
            {
                Padding = (Thickness)FindResource("PaddingHorizontalMargins")
            };
            Grid.SetRow(barsGrid, 1);

            var barsStack = new StackLayout();

            var searchGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            searchGrid.SetBinding(IsVisibleProperty, "IsSearchVisible");

            var backButton = new Button
            {
                Style = (Style)FindResource("ImageTextButtonRoundedStyle"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 30d,
                BackgroundColor = Color.Transparent
            };
            backButton.SetDynamicResource(Button.TextColorProperty, "LabelColor");
            backButton.SetBinding(Button.CommandProperty, "CommandGoBack");
            backButton.ImageSource = CreateIcon("\uDB80\uDC4D", "LargerSize");
            searchGrid.Children.Add(backButton);

            txtSearch = new CustomEntry
            {
                StyleId = "txtSearch",
                MaxLength = 50,
                Placeholder = Translate("PHL_Search"),
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing
            };
            Grid.SetColumn(txtSearch, 1);
            txtSearch.SetBinding(Entry.TextProperty, new Binding("SearchText", BindingMode.TwoWay));
            txtSearch.SetBinding(CustomEntry.CommandTextChangedProperty, "CommandSearchTextChanged");
            searchGrid.Children.Add(txtSearch);

            barsStack.Children.Add(searchGrid);

            var selectionGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                IsVisible = false
            };
            var multiSelectionTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("SelectionMode"),
                Value = SelectionMode.Multiple
            };
            multiSelectionTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            selectionGrid.Triggers.Add(multiSelectionTrigger);

            var selectionActions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 20d
            };
            Grid.SetColumn(selectionActions, 1);

            var deleteAction = new StackLayout { Spacing = 0d };
            deleteAction.SetBinding(TouchEffect.CommandProperty, "CommandDeleteContacts");
            deleteAction.Children.Add(new Label
            {
                Style = (Style)FindResource("FontIconLabel"),
                Text = "\uDB82\uDDE7",
                HorizontalOptions = LayoutOptions.Center
            });
            var deleteLabel = new Label
            {
                Text = Translate("_delete"),
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            deleteLabel.SetDynamicResource(Label.FontSizeProperty, "LittleSize");
            deleteAction.Children.Add(deleteLabel);
            selectionActions.Children.Add(deleteAction);

            var discardAction = new StackLayout { Spacing = 0d };
            discardAction.SetBinding(TouchEffect.CommandProperty, "CommandDiscardSelection");
            discardAction.Children.Add(new Label
            {
                Style = (Style)FindResource("FontIconLabel"),
                Text = "\uDB80\uDD56",
                HorizontalOptions = LayoutOptions.Center
            });
            var discardLabel = new Label
            {
                Text = Translate("_discard"),
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            discardLabel.SetDynamicResource(Label.FontSizeProperty, "LittleSize");
            discardAction.Children.Add(discardLabel);
            selectionActions.Children.Add(discardAction);

            selectionGrid.Children.Add(selectionActions);
            barsStack.Children.Add(selectionGrid);
            barsGrid.Children.Add(barsStack);
            rootGrid.Children.Add(barsGrid);

            // Contact list
            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 2);
            refreshView.SetBinding(RefreshView.CommandProperty, "CommandRefreshContacts");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

            var contactList = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = (DataTemplate)FindResource("contactTemplate2"),
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 0d }
            };
            contactList.SetBinding(ItemsView.ItemsSourceProperty, "ContactSource");
            refreshView.Content = contactList;
            rootGrid.Children.Add(refreshView);

            // More panel
            var morePanel = new Grid();
            Grid.SetRow(morePanel, 0);
            Grid.SetRowSpan(morePanel, 3);
            morePanel.SetBinding(IsVisibleProperty, "IsPanelMoreVisible");

            var overlay = new BoxView
            {
                Color = Color.Black,
                Opacity = 0.5
            };
            var overlayTap = new TapGestureRecognizer();
            overlayTap.SetBinding(TapGestureRecognizer.CommandProperty, "CommandShowHidePanelMore");
            overlay.GestureRecognizers.Add(overlayTap);
            morePanel.Children.Add(overlay);

            var menuGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 200d,
                BackgroundColor = Color.Red,
                Margin = new Thickness(0d, 40d, 10d, 0d)
            };

            var menuContent = new Grid
            {
                Padding = (Thickness)FindResource("PaddingAllMargins")
            };
            menuContent.SetDynamicResource(BackgroundColorProperty, "PrimaryDark");

            var menuItems = new StackLayout
            {
                Margin = (Thickness)FindResource("PaddingHorizontalMargins")
            };

            var searchItem = new Label
            {
                Style = (Style)FindResource("ButtonLabelStyle"),
                Text = Translate("Search")
            };
            searchItem.SetDynamicResource(Label.TextColorProperty, "LabelColorInverted");
            searchItem.SetBinding(TouchEffect.CommandProperty, "CommandShowSearch");
            menuItems.Children.Add(searchItem);

            var syncItem = new Label
            {
                Style = (Style)FindResource("ButtonLabelStyle"),
                Text = Translate("Sync"),
                HorizontalOptions = LayoutOptions.Start
            };
            syncItem.SetDynamicResource(Label.TextColorProperty, "LabelColorInverted");
            syncItem.SetBinding(TouchEffect.CommandProperty, "CommandSync");
            menuItems.Children.Add(syncItem);

            menuContent.Children.Add(menuItems);
            menuGrid.Children.Add(menuContent);
            morePanel.Children.Add(menuGrid);
            rootGrid.Children.Add(morePanel);

            Content = rootGrid;
        }

        private static FontImageSource CreateIcon(string glyph, string sizeKey)
        {
            var icon = new FontImageSource { Glyph = glyph };
            icon.SetDynamicResource(FontImageSource.FontFamilyProperty, "MaterialFontFamily");
            icon.SetDynamicResource(FontImageSource.SizeProperty, sizeKey);
            icon.SetDynamicResource(FontImageSource.ColorProperty, "LabelColor");
            return icon;
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
