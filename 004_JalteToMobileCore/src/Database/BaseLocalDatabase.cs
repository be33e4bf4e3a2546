/*
 * Lazily opens one SQLite file per subclass and creates or migrates its schema before handing out
 * connections. Both connection properties call Open, which works under a lock. Open builds the
 * synchronous connection and compares the stored schema version with SchemaVersion. On a mismatch
 * it calls the subclass's CreateOrAlterDatabase, and only after that opens the async connection on
 * the same path.
 */
#region using

using JalteTo.Mobile.Core.Exceptions;
using SQLite;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Database
{
    /// <summary>
    /// A SQLite file in the folder IDatabasePathService gives. It is opened on first use; then the
    /// DatabaseParameter table holds the schema version, and CreateOrAlterDatabase runs whenever the
    /// stored version differs from SchemaVersion.
    /// </summary>
    public abstract class BaseLocalDatabase
    {
        #region Fields

        private readonly object _openLock = new object();
        private SQLiteConnection _connection;
        private SQLiteAsyncConnection _connectionAsync;

        #endregion

        #region Properties

        public abstract int SchemaVersion { get; }

        public abstract string DatabaseFileName { get; }

        /// <summary>
        /// Callers hold it around their reads and writes.
        /// </summary>
        public SemaphoreSlim Semaphore { get; } = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Resolved through DependencyService on every read, so the platform must register an
        /// IDatabasePathService before the first connection is requested.
        /// </summary>
        public string DatabaseFilePath => Path.Combine(DependencyService.Get<IDatabasePathService>().GetDatabasePath(), DatabaseFileName);

        public SQLiteConnection Connection
        {
            get
            {
                Open();
                return _connection;
            }
        }

        public SQLiteAsyncConnection ConnectionAsync
        {
            get
            {
                Open();
                return _connectionAsync;
            }
        }

        #endregion

        #region Methods

        public abstract bool CreateOrAlterDatabase(SQLiteConnection con);

        private void Open()
        {
            try
            {
                lock (_openLock)
                {
                    // _connection is assigned last, so a non-null value means setup finished. A
                    // failed setup leaves it null, and the next call tries again.
                    if (_connection != null)
                    {
                        return;
                    }

                    var path = DatabaseFilePath;
                    var connection = new SQLiteConnection(path);

                    connection.CreateTable<DatabaseParameter>();

                    var parameter = connection.Table<DatabaseParameter>().FirstOrDefault();

                    // For example, a stored version 3 with SchemaVersion 4, or no row at all in a
                    // fresh file, sends the connection to CreateOrAlterDatabase.
                    if (parameter == null || parameter.CurrentSchemaVersion != SchemaVersion)
                    {
                        // The version is stored only when the subclass reports success. On false
                        // the old value stays, so the migration runs again the next time a new
                        // instance opens the file.
                        if (CreateOrAlterDatabase(connection))
                        {
                            if (parameter == null)
                            {
                                parameter = new DatabaseParameter();
                            }

                            parameter.CurrentSchemaVersion = SchemaVersion;
                            connection.InsertOrReplace(parameter);
                        }
                    }

                    _connectionAsync = new SQLiteAsyncConnection(path);
                    _connection = connection;
                }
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
