/*
 * Code-behind for a compiled Xamarin.Forms page built on ContentPageBase.
 */
using JalteTo.Mobile.Core.Base;
using GaltaDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentPageBase
    {
        public AboutView()
        {
            // Builds the controls declared in the page's XAML; without this call the page stays
            // empty.
            InitializeComponent();
        }
    }
}
