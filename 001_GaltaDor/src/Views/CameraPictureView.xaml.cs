/*
 * Builds the page's XAML-defined content on construction and passes any loading failure to
 * ExceptionHandler.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace GaltaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CameraPictureView : ContentPageBase
	{
		public CameraPictureView()
		{
			try
			{
				InitializeComponent();
			}
			catch (System.Exception ex)
			{
				// Not rethrown, so the page is still created even when loading its layout fails.
				ExceptionHandler.HandleException(ex);
			}
		}
	}
}
