using JalteTo.Mobile.Core.Base;
using GaltaDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactScanResultView : ContentPageBase
    {
        ContactScanResultViewModel ContactScanResultViewModel;
        public ContactScanResultView()
        {
            InitializeComponent();
            ContactScanResultViewModel = ViewModel as ContactScanResultViewModel;
            scannedCard.ContactInfo = ContactScanResultViewModel.ContactInfo;
        }
    }
}
