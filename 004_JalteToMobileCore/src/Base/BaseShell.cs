using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Base
{
    /// <summary>
    /// Shell base of the app's shell view.
    /// </summary>
    public class BaseShell : Shell
    {
    }
}
