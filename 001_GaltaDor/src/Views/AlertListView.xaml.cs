/*
 * Code-behind for a XAML page that builds its compiled layout when constructed and passes any
 * exception raised during that build to ExceptionHandler.HandleException.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertListView : ContentPageBase
    {
        public AlertListView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exception)
            {
                // If loading fails partway, the page object may have only some of its XAML
                // elements created.
                ExceptionHandler.HandleException(exception);
            }
        }
    }
}
