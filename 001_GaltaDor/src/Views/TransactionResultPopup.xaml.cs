using System;

using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionResultPopup : ContentView
    {
        bool _isValid = false;
        public ViewModelBase ViewModelBase { get; set; }

        public bool IsValid { 
            get 
            { 
                return _isValid; 
            }
            set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }
        /// <summary>
        /// Leaves ViewModelBase unset, so it must be assigned through the property before the close
        /// button can navigate.
        /// </summary>
        public TransactionResultPopup() 
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// Each step runs inside one try block, so an exception goes to ExceptionHandler and the
        /// popup keeps whatever was filled in before it.
        /// </summary>
        public TransactionResultPopup(ViewModelBase viewModel, string title, string message, string transactionNo, bool isValid, View additionalContent = null)
        {
            try
            {
                InitializeComponent();
                
                lblTitle.Text = title;

                // A message that comes back empty from EmptyIfNull leaves the label untouched;
                // only a non-empty message sets its text and makes it visible.
                if (message.EmptyIfNull().Length > 0)
                {
                    lblMessage.Text = message;
                    lblMessage.IsVisible = true;
                }

                if (transactionNo.EmptyIfNull().Length > 0)
                {
                    // For example, transactionNo "12345" shows as the translated "Reference" text
                    // followed by ": 12345".
                    lblTransactionNo.Text = Translator.Translate("Reference") + ": " + transactionNo;
                    lblTransactionNo.IsVisible = true;
                }

                // Set through the property so the change notification fires.
                IsValid = isValid;
                
                if (additionalContent != null)
                {
                    gridAdditionalContent.Children.Add(additionalContent);
                    gridAdditionalContent.IsVisible = true;
                }

                // Assigned last, so it stays unset if any earlier step throws, and the close
                // handler depends on it.
                this.ViewModelBase = viewModel;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The handler is async void, so the catch keeps navigation errors inside this method.
        /// </summary>
        async void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                await ViewModelBase.NavigationService.GoBackAsync(null, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
