using Xamarin.Forms;

namespace JalteTo.Mobile.Controls
{
    public class CustomNavigationPage : NavigationPage
    {
        #region Properties
        /// <summary>
        /// Set by the platform renderer while it lays out the page itself; size changes are then ignored
        /// </summary>
        public bool IgnoreLayoutChange { get; set; }
        #endregion

        public CustomNavigationPage()
        {
        }

        public CustomNavigationPage(Page root) : base(root)
        {
        }

        #region Overrides
        protected override void OnSizeAllocated(double width, double height)
        {
            if (!IgnoreLayoutChange)
            {
                base.OnSizeAllocated(width, height);
            }
        }
        #endregion
    }
}
