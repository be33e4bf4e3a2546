using JalteTo.Mobile.Controls;
using FFImageLoading.Forms;
using GaltaDor.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactView : JalteTo.Mobile.Core.Base.ContentPageBase
    {
        private View CreateContactItemView()
        {
            var itemGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 20 }
                }
            };
            itemGrid.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("BindingContext.CommandContactLongPressed", source: this));
            itemGrid.SetBinding(TouchEffect.LongPressCommandParameterProperty, new Binding("."));

            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CommandContactTapped", source: this));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            itemGrid.GestureRecognizers.Add(tapGesture);

            var selectionCheckBox = new CheckBox
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(selectionCheckBox, 1);
            Grid.SetColumn(selectionCheckBox, 0);
            selectionCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected", BindingMode.TwoWay));
            selectionCheckBox.Triggers.Add(new DataTrigger(typeof(CheckBox))
            {
                Binding = new Binding("BindingContext.SelectionMode", source: this),
                Value = SelectionMode.Multiple,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
            });
            itemGrid.Children.Add(selectionCheckBox);

            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                },
                Padding = (Thickness)FindStaticResource("PaddingHorizontalMargins")
            };
            Grid.SetColumn(contentGrid, 1);
            Grid.SetRow(contentGrid, 1);

            var thumbnail = new CustomImage
            {
                HeightRequest = 90,
                WidthRequest = 160,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(thumbnail, 0);
            thumbnail.SetBinding(CachedImage.SourceProperty, "ImageSource_BusinessCardThumbnail");
            contentGrid.Children.Add(thumbnail);

            var detailsStack = new StackLayout
            {
                IsVisible = true,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(detailsStack, 0);
            Grid.SetColumn(detailsStack, 1);

            var fullNameLabel = new Label { FontAttributes = FontAttributes.Bold };
            fullNameLabel.SetBinding(Label.TextProperty, "FullName");
            detailsStack.Children.Add(fullNameLabel);

            detailsStack.Children.Add(CreateSmallLabel("JobTitle"));
            detailsStack.Children.Add(CreateSmallLabel("Company"));

            var phoneGrid = new Grid();
            var workPhoneLabel = CreateSmallLabel("WorkPhone");
            Grid.SetColumn(workPhoneLabel, 0);
            phoneGrid.Children.Add(workPhoneLabel);
            var mobilePhoneLabel = CreateSmallLabel("MobilePhone");
            Grid.SetColumn(mobilePhoneLabel, 1);
            phoneGrid.Children.Add(mobilePhoneLabel);
            detailsStack.Children.Add(phoneGrid);

            detailsStack.Children.Add(CreateSmallLabel("Email"));

            contentGrid.Children.Add(detailsStack);
            itemGrid.Children.Add(contentGrid);

            var notSyncedLabel = new Label
            {
                Style = (Style)FindStaticResource("FontIconLabel"),
                Text = "\uDB80\uDD64",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(notSyncedLabel, 1);
            notSyncedLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsSynced", converter: (IValueConverter)FindStaticResource("InverseBoolConverter")));
            notSyncedLabel.SetDynamicResource(Label.FontSizeProperty, "MediumSize");
            itemGrid.Children.Add(notSyncedLabel);

            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = Color.LightGray,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(separator, 2);
            Grid.SetColumn(separator, 1);
            itemGrid.Children.Add(separator);

            return itemGrid;
        }

        private static Label CreateSmallLabel(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(Label.FontSizeProperty, "LittleSize");
            return label;
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
