/*
 * Builds the home page from its XAML and passes any exception raised during loading to
 * ExceptionHandler.HandleException rather than rethrowing it here.
 */
using System;

using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPageBase
    {
        public HomeView()
        {
            try
            {
                // XamlCompilation compiles the XAML at build time, and this call loads it.
                InitializeComponent();

            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }
    }
}
