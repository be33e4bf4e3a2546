/*
 * Builds the contact detail page from its compiled XAML layout and passes any exception raised
 * while loading it to ExceptionHandler.HandleException instead of rethrowing it here.
 */
namespace GaltaDor.Views
{
    using System;

    using JalteTo.Mobile.Core.Base;
    using JalteTo.Mobile.Core.Exceptions;
    using GaltaDor.ViewModels;

    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactDetailView : ContentPageBase
    {
        public ContactDetailView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                // Nothing is rethrown here, so unless the handler throws, the constructor returns
                // even when InitializeComponent failed partway.
                ExceptionHandler.HandleException(e);
            }
        }
    }
}
