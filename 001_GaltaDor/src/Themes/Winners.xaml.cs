/*
 * Code-behind for a compiled XAML resource dictionary; the constructor loads its resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Winners : ResourceDictionary
    {
        public Winners()
        {
            InitializeComponent();
        }
    }
}
