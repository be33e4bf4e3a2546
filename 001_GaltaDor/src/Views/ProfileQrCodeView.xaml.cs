/*
 * Code-behind for a compiled XAML page whose constructor loads its layout and passes any failure
 * to the shared exception handler.
 */
using System;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileQrCodeView : ContentPageBase
    {
        public ProfileQrCodeView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // This catch does not rethrow the exception itself.
                ExceptionHandler.HandleException(e);
            }
        }
    }
}
