/*
 * Code-behind for a XAML page that builds its layout from markup when constructed, and passes any
 * exception raised while loading that markup to a shared exception handler.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerView : ContentPageBase
    {
        #region CONSTRUCTOR
        public DatePickerView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The constructor still returns after this, so the page can exist with some of its
                // XAML elements not created.
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
    }
}
