/*
 * Builds the page from its XAML markup when constructed, passing any load failure to a shared
 * handler instead of letting it propagate.
 */
using JalteTo.Mobile.Core.Exceptions;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GaltaDor.ViewModels;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutletView
    {
        public OutletView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The constructor still returns afterwards, so the view can end up only partly
                // initialised.
                ex.HandleException();
            }
        }
    }
}
