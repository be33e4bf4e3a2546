using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Base
{
    /// <summary>
    /// Application base; the app gives the signed-in user for exception records (0 = nobody).
    /// </summary>
    public class BaseApp : Application
    {
        #region Properties

        public virtual int UserID => 0;

        #endregion
    }
}
