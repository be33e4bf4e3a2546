using System;
using Xamarin.Forms;
using JalteTo.Mobile.Core.Base;
using Xamarin.Forms.Xaml;
using JalteTo.Mobile.Core.Extensions;

namespace GaltaDor
{
    public partial class App : BaseApp
    {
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
            formattedText.Spans.Add(new Span { Text = " | " });
            formattedText.Spans.Add(invoiceAmountSpan);

            var transactionLabel = new Label();
            transactionLabel.SetDynamicResource(Label.FontSizeProperty, "LittleSize");
            transactionLabel.FormattedText = formattedText;
            details.Children.Add(transactionLabel);

            var dateLabel = new Label();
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
            amountLabel.SetBinding(Label.TextColorProperty, "AmountColor");
            amountLabel.SetDynamicResource(Label.FontSizeProperty, "MediumSize");
            grid.Children.Add(amountLabel);

            var separator = new BoxView
            {
                HeightRequest = 0.5,
                Margin = new Thickness(0d, 10d)
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 3);
            separator.SetDynamicResource(BoxView.ColorProperty, "LabelColor");
            grid.Children.Add(separator);

            return grid;
        }
    }

}
