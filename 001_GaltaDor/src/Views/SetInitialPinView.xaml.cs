using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;

namespace GaltaDor.Views
{
    /// <summary>
    ///  Set Initial PIN View
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetInitialPinView : ContentPageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetInitialPinView"/> class.
        /// </summary>
        public SetInitialPinView()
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
