/*
 * Shows a one-button alert with a message and title, returning a task the caller can await.
 */
#region using

using System.Threading.Tasks;

#endregion

namespace JalteTo.Mobile.Core.Services
{
    public interface IDialogService
    {
        #region Methods

        Task ShowAlertAsync(string message, string title, string buttonLabel);

        #endregion
    }
}
