using JalteTo.Mobile.Core.Base;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ContactView : ContentPageBase
    {
        public ContactView()
        {
            InitializeComponent();
        }
    }
}
