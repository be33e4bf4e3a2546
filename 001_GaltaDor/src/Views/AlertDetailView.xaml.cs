/*
 * Code-behind for a compiled XAML page whose constructor builds the page's elements and passes any
 * exception from that step to a shared handler instead of throwing.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertDetailView : ContentPageBase
    {
        public AlertDetailView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so construction still completes and the page can
                // exist with some or none of its XAML elements created.
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
