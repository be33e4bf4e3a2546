using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;

namespace GaltaDor.Views
{
    /// <summary>
    ///  Change PIN View
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePinView : ContentPageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangePinView"/> class.
        /// </summary>
        public ChangePinView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
