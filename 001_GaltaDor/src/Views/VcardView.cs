using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Extensions;

namespace GaltaDor.Views {
	public partial class VcardView : ContentPageBase {
		private sealed partial class r {
			internal object LoadDataTemplate() {
				var page = parentValues?.OfType<VcardView>().FirstOrDefault();

				var frame = new Frame();
				frame.BackgroundColor = (Color)LookupStaticResource("PageBackgroundColor");

				var grid = new Grid();
				grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*"));
				grid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto"));

				var descriptionLabel = new Label();
				descriptionLabel.SetValue(Grid.ColumnProperty, 1);
				descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
				descriptionLabel.FontAttributes = FontAttributes.Bold;
				descriptionLabel.SetDynamicResource(Label.FontSizeProperty, "MediumSize");
				descriptionLabel.VerticalOptions = LayoutOptions.Center;
				grid.Children.Add(descriptionLabel);

				var linksLayout = new StackLayout();
				linksLayout.Orientation = StackOrientation.Horizontal;
				linksLayout.HorizontalOptions = LayoutOptions.End;
				linksLayout.SetValue(Grid.RowProperty, 1);
				linksLayout.SetValue(Grid.ColumnProperty, 1);
				linksLayout.Spacing = 20d;

				var viewLabel = new Label();
				viewLabel.Style = (Style)LookupStaticResource("LinkLabelStyle");
				viewLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "View" }).ProvideValue(null);
				var viewTap = new TapGestureRecognizer();
				viewTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CommandViewDocumentTapped", source: page));
				viewTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				viewLabel.GestureRecognizers.Add(viewTap);
				linksLayout.Children.Add(viewLabel);

				var shareLabel = new Label();
				shareLabel.Style = (Style)LookupStaticResource("LinkLabelStyle");
				shareLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "Share" }).ProvideValue(null);
				var shareTap = new TapGestureRecognizer();
				shareTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CommandShareDocumentTapped", source: page));
				shareTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				shareLabel.GestureRecognizers.Add(shareTap);
				linksLayout.Children.Add(shareLabel);

				grid.Children.Add(linksLayout);
				frame.Content = grid;
				return frame;
			}

			private object LookupStaticResource(string key) {
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
							return value;
					}
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
