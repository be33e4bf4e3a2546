/*
 * Builds a popup page from compiled XAML, sending any layout-loading exception to a shared
 * handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Base;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupLoadingView : PopupPageBase
    {
        public PopupLoadingView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The exception is not rethrown, so construction still completes, possibly with
                // controls missing.
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
