using JalteTo.Mobile.Controls;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VcardView : ContentPageBase
    {
        public VcardView()
        {
            InitializeComponent();
        }

        private object LoadLinkTemplate()
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var iconLabel = new Label
            {
                Style = (Style)FindResource("FontIconLabel"),
                VerticalOptions = LayoutOptions.Center
            };
            iconLabel.SetBinding(Label.TextProperty, "LinkTypeIcon");
            Grid.SetColumn(iconLabel, 0);
            grid.Children.Add(iconLabel);

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.SetDynamicResource(Label.FontSizeProperty, "MediumSize");
            Grid.SetColumn(nameLabel, 1);
            grid.Children.Add(nameLabel);

            var actions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 20d
            };
            Grid.SetRow(actions, 1);
            Grid.SetColumn(actions, 1);
            actions.Children.Add(CreateLinkAction("View", "BindingContext.CommandViewLinkTapped"));
            actions.Children.Add(CreateLinkAction("Share", "BindingContext.CommandShareLinkTapped"));
            grid.Children.Add(actions);

            return new Frame
            {
                BackgroundColor = (Color)FindResource("PageBackgroundColor"),
                Content = grid
            };
        }

        private Label CreateLinkAction(string textKey, string commandPath)
        {
            var label = new Label
            {
                Style = (Style)FindResource("LinkLabelStyle"),
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null)
            };

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: vcardView));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            label.GestureRecognizers.Add(tap);

            return label;
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
