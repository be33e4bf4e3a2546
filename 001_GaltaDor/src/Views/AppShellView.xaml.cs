using System;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    public partial class AppShellView : BaseShell
    {
        public AppShellView()
        {
            InitializeComponent();
            // Called after InitializeComponent, so the XAML-declared shell elements are loaded
            // before ConstructShell runs.
            ConstructShell();
        }

        private void ConstructShell()
        {
            // Any exception from reading the settings service goes to ExceptionHandler instead of
            // escaping the constructor.
            try
            {
                var isLoyalty = App.SettingsService.IsModuleLoyalty;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
