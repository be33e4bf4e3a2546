using JalteTo.Mobile.Core.Extensions;
using Xamarin.Forms;

namespace GaltaDor.Views
{
    public partial class VcardView
    {
        private object LoadAddressTemplate()
        {
            var frame = new Frame();
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");

            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0
            };

            var fullAddressLabel = new Label();
            Grid.SetRow(fullAddressLabel, 0);
            Grid.SetColumnSpan(fullAddressLabel, 2);
            fullAddressLabel.SetBinding(Label.TextProperty, new Binding("FullAddress"));
            grid.Children.Add(fullAddressLabel);

            var addressTypeLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(addressTypeLabel, 1);
            Grid.SetColumn(addressTypeLabel, 0);
            addressTypeLabel.SetBinding(Label.TextProperty, new Binding("AddressType"));
            addressTypeLabel.SetDynamicResource(Label.FontSizeProperty, "LittleSize");
            grid.Children.Add(addressTypeLabel);

            var shareLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(shareLayout, 1);
            Grid.SetColumn(shareLayout, 1);

            var shareLabel = new Label
            {
                Style = (Style)FindResource("LinkLabelStyle"),
                Text = (string)new TranslateExtension { Text = "Share" }.ProvideValue(null)
            };

            var shareTap = new TapGestureRecognizer();
            shareTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CommandShareAddressLocation", source: this));
            shareTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            shareLabel.GestureRecognizers.Add(shareTap);

            shareLayout.Children.Add(shareLabel);
            grid.Children.Add(shareLayout);

            frame.Content = grid;
            return frame;
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
