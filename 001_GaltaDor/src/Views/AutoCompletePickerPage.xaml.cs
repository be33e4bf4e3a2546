/*
 * Shows a popup page holding an auto-complete entry. The parameterized constructor builds an entry
 * from the caller's view model, data source and display path, puts it as the first child of the
 * Grid in MainContent and focuses its search box. Both constructors pass any exception to
 * ExceptionHandler instead of throwing.
 */
using JalteTo.Mobile.Controls;
using JalteTo.Mobile.Core;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Models.Base;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoCompletePickerPage : CustomPopupPage
    {
        public AutoCompletePickerPage()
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

        /// <summary>
        /// dataTemplate is null when the caller gives none.
        /// </summary>
        public AutoCompletePickerPage(ViewModelBase callerViewModel, IEnumerable<BaseModel> dataSource, string displayMemberPath, DataTemplate dataTemplate = null)
        {
            try
            {
                InitializeComponent();

                // The configured entry takes the place of the XAML one, so that the page shows it.
                this.autoCompleteEntry = new CustomAutoCompleteEntry(callerViewModel, dataSource, displayMemberPath, dataTemplate, false, null);
                ((Grid)MainContent).Children[0] = this.autoCompleteEntry;
                // Focus runs after the swap, so it goes to the entry the page now shows.
                this.autoCompleteEntry.SearchEntry.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
