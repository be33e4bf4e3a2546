/*
 * Page whose constructor builds its XAML-defined layout and passes any exception from that build
 * to a shared handler.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using GaltaDor.ViewModels;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionHistoryView : ContentPageBase
    {
        public TransactionHistoryView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Nothing is rethrown here, so unless the handler throws, the page is still
                // constructed even if its layout failed to load.
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
