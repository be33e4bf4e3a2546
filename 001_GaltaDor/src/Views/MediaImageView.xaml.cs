/*
 * Builds the page from its compiled XAML. A failure while loading the layout goes to
 * ExceptionHandler.HandleException, and construction still completes.
 */
using System;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaImageView : ContentPageBase
    {
        public MediaImageView()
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
