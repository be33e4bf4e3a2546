/*
 * Code-behind for a four-box one-time-code page: focus starts in the first box, each box passes
 * focus to the next once it holds one character, and the fourth calls Submit on the bound
 * OTPViewModel. Every member wraps its work so exceptions go to ExceptionHandler instead of
 * escaping.
 */
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OTPView
	{
		public OTPView()
		{
			try
			{
				InitializeComponent();
			}
			catch (System.Exception e)
			{
				ExceptionHandler.HandleException(e);
			}
		}

		protected override void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// Put the cursor in the first box so typing can begin without a tap.
				this.txtOTP1.Focus();
			}
			catch (System.Exception e)
			{
				ExceptionHandler.HandleException(e);
			}
		}

		void txtOTP1_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Only an exact length of one advances: clearing a box to "" or pasting "12"
				// leaves focus where it is.
				if (e.NewTextValue != null &&
				    e.NewTextValue.Length == 1)
				{
					this.txtOTP2.Focus();
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		void txtOTP2_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (e.NewTextValue != null &&
				    e.NewTextValue.Length == 1)
				{
					this.txtOTP3.Focus();
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		void txtOTP3_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (e.NewTextValue != null &&
				    e.NewTextValue.Length == 1)
				{
					this.txtOTP4.Focus();
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		void txtOTP4_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (e.NewTextValue != null &&
				    e.NewTextValue.Length == 1)
				{
					// Drop focus from the last box before submitting the code.
					this.txtOTP4.Unfocus();
					(this.BindingContext as ViewModels.OTPViewModel).Submit();
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
	}
}
