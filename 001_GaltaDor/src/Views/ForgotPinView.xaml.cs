/*
 * Code-behind for a XAML page whose constructor builds its compiled markup and sends any exception
 * from that step to ExceptionHandler.HandleException.
 */
using JalteTo.Mobile.Core.Exceptions;
using System;
using GaltaDor.ViewModels;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPinView : JalteTo.Mobile.Core.Base.ContentPageBase
	{
		public ForgotPinView()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
	}
}
