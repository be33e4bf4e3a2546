/*
 * Code-behind for a compiled XAML page that builds its layout on construction and passes any
 * failure to a shared exception handler.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactScanResultView : ContentPageBase
    {
        public ContactScanResultView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exception)
            {
                // If the handler does not rethrow, the page is still created, possibly with its
                // XAML content only partly built.
                ExceptionHandler.HandleException(exception);
            }
        }
    }
}
