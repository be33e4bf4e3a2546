/*
 * Subclasses PancakeView without adding any behaviour of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace JalteTo.Mobile.Controls
{
    public class CustomPancakeView : PancakeView
    {
        public CustomPancakeView()
        {
        }
    }
}
