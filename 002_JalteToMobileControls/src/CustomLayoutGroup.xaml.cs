/*
 * Builds a XAML-defined view with a two-way bindable Text property, and forwards AdditionalContent
 * to an inner element named additionalContent.
 */
using System.ComponentModel;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalteTo.Mobile.Controls
{
	[DesignTimeVisible(true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomLayoutGroup : ContentView
	{
		public static readonly BindableProperty TextProperty =
		BindableProperty.Create(nameof(Text),
			typeof(string),
			typeof(CustomLayoutGroup),
			string.Empty,
			BindingMode.TwoWay);

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set
			{
				SetValue(TextProperty, value);
				OnPropertyChanged(nameof(Text));
			}
		}

		public View AdditionalContent
		{
			// Reads and writes pass straight through to that XAML element.
			get { return additionalContent.Content; }
			set { additionalContent.Content = value; }
		}

		public CustomLayoutGroup()
		{
			try
			{
				InitializeComponent();
			}
			catch (System.Exception ex)
			{
				// XAML construction errors go to the shared handler instead of propagating, so the
				// constructor still returns an instance.
				ExceptionHandler.HandleException(ex);
			}
		}
	}
}
