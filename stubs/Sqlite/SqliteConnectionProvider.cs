// Stands in for the SQL Server Compact provider (System.Data.SqlServerCe): every connection NHibernate opens enforces foreign keys, as SQL Server Compact does.
using System.Data.Common;
using NHibernate.Connection;

namespace DorraVexBusinessObjects.Persistence
{
    /// <summary>
    /// Opens the connections of the SqliteDriver with foreign keys switched on (SQLite leaves them off).
    /// </summary>
    public class SqliteConnectionProvider : DriverConnectionProvider
    {
        public override DbConnection GetConnection(string connectionString)
        {
            DbConnection connection = base.GetConnection(connectionString);
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA foreign_keys = ON";
                command.ExecuteNonQuery();
            }
            return connection;
        }
    }
}
