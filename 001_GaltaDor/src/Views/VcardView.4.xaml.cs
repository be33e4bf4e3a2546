using JalteTo.Mobile.Core.Base;
using GaltaDor.Activities;
using GaltaDor.Helpers;
using GaltaDor.Models;
using GaltaDor.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using GaltaDor.Services;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VcardView : ContentPageBase
    {
        public VcardView()
        {
            InitializeComponent();
        }
    }
}
