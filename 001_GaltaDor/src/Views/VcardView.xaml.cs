/*
 * Code-behind for a compiled XAML page based on ContentPageBase; the constructor loads the markup
 * and hands any failure to ExceptionHandler.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaltaDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VcardView : ContentPageBase
    {
        public VcardView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception e)
            {
                // The exception is passed on here rather than rethrown by this block.
                ExceptionHandler.HandleException(e);
            }
        }
    }
}
