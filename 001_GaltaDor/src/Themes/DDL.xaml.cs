/*
 * Code-behind for a compiled XAML resource dictionary whose constructor loads its resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DDL : ResourceDictionary
    {
        public DDL()
        {
            InitializeComponent();
        }
    }
}
