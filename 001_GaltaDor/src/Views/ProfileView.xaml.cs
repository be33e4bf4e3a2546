/*
 * Code-behind for a ContentPageBase page whose XAML markup is compiled at build time.
 */
using JalteTo.Mobile.Core.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentPageBase
    {
        public ProfileView()
        {
            // Builds the controls declared in XAML, and named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
