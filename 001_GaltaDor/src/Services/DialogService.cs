/*
 * Implements IDialogService by passing the message, title and button label to
 * CoreMessageDialog.ShowAsync and returning its task; a failure while starting the dialog is
 * logged and rethrown.
 */
using System;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;

namespace GaltaDor.Services
{
    public class DialogService : IDialogService
    {
        #region Methods

        public Task ShowAlertAsync(string message, string title, string buttonLabel)
        {
            try
            {
                return CoreMessageDialog.ShowAsync(message, title, buttonLabel);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion
    }
}
