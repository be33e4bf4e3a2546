/*
 * Loads the page's compiled XAML; a failure while building it is passed to
 * ExceptionHandler.HandleException rather than thrown from the constructor.
 */
using JalteTo.Mobile.Core.Exceptions;
using System;
using GaltaDor.ViewModels;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChangePasswordView : JalteTo.Mobile.Core.Base.ContentPageBase
	{
		public ChangePasswordView()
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
