/*
 * Supplies the file system path where the local database is stored.
 */
#region using


#endregion

namespace JalteTo.Mobile.Core.Database
{
    public interface IDatabasePathService
    {
        #region Methods

        string GetDatabasePath();

        #endregion
    }
}
