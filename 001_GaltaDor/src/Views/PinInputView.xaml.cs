/*
 * Collects a PIN in a Xamarin.Forms view and either checks it against an expected value or returns
 * it unchecked. Validation runs when the entry reaches four characters or when OK is tapped. A
 * mismatch shows a translated dialog, then clears and refocuses the entry. A match, or no expected
 * PIN, passes the typed text to the view model's GoBackAsync. ViewModelBase is set only by the
 * second constructor or the public setter, so validation needs one of them.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinInputView : ContentView
    {
        public ViewModelBase ViewModelBase { get; set; }

        /// <summary>
        /// Null or empty turns the check off, so any typed PIN is accepted.
        /// </summary>
        public string ValidPIN { get; set; }

        public PinInputView()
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

        public PinInputView(ViewModelBase viewModel, string message, string validPIN = "")
        {
            try
            {
                InitializeComponent();
                ViewModelBase = viewModel;
                lblMessage.Text = message;
                ValidPIN = validPIN;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Being async void, exceptions after the first await never reach the callers' try blocks,
        /// so they are handled here.
        /// </summary>
        private async void ValidatePIN()
        {
            try
            {
                string typedPIN = this.txtPIN.Text;
                // With ValidPIN "1234", typing "1243" shows the dialog and clears, while typing
                // "1234" goes back with that text.
                if (ValidPIN.EmptyIfNull().Length > 0 && typedPIN != ValidPIN)
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("InvalidPin"), "", "OK");
                    ClearPIN();
                }
                else
                {
                    await ViewModelBase.GoBackAsync(typedPIN, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void ClearPIN()
        {
            try
            {
                // Clearing raises TextChanged with length zero, so it never re-triggers
                // validation.
                this.txtPIN.Text = string.Empty;
                this.txtPIN.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex); throw ex;
            }
        }

        private void btnOk_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                ValidatePIN();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void btnClear_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                ClearPIN();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void txtPIN_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only an exact length of four submits automatically, so longer text must be sent
                // with OK.
                if (e.NewTextValue != null && e.NewTextValue.Length == 4)
                {
                    ValidatePIN();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
