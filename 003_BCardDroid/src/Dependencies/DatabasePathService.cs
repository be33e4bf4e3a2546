/*
 * Returns the Personal special folder as the location for the database. Any exception is logged
 * through ExceptionHandler and then thrown again to the caller.
 */
using System;
using JalteTo.Mobile.Core.Database;
using JalteTo.Mobile.Core.Exceptions;

[assembly: Xamarin.Forms.Dependency(typeof(BCard.Droid.Dependencies.DatabasePathService))]

namespace BCard.Droid.Dependencies
{
    public class DatabasePathService : IDatabasePathService
    {
        public string GetDatabasePath()
        {
            try
            {
                return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            } 
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
