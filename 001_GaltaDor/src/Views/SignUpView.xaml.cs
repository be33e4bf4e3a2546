/*
 * Builds the sign-up page from compiled XAML, then fills the agreement label with translated text
 * naming the app, sending any setup failure to the shared exception handler.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpView : JalteTo.Mobile.Core.Base.ContentPageBase
    {
        public SignUpView()
        {
            try
            {
                this.InitializeComponent();
                // Must follow InitializeComponent, which creates the label; "{0}" is swapped by
                // plain string replacement, so other braces stay as written.
                lblAgreementNotification.Text = Translator.Translate("IsAgree_Notifications").Replace("{0}", AppInfo.Name);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
