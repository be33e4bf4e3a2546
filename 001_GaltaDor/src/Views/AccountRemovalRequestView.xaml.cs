/*
 * Builds the view's XAML-defined content when constructed, passing any loading exception to the
 * shared handler so construction still completes.
 */
using JalteTo.Mobile.Core.Exceptions;

namespace GaltaDor.Views
{
    public partial class AccountRemovalRequestView
    {
        public AccountRemovalRequestView()
        {
            // After a caught failure, the view may be only partly loaded.
            try
            {
                //Inicializamos el constructor del componente
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                //Registramos error de inicialización.
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
