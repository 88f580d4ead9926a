// Stands in for the SQL Server Compact provider (System.Data.SqlServerCe): NHibernate reaches the DorraVex_DB.sdf, an SQLite file here, through Mono.Data.Sqlite.
using NHibernate.Driver;

namespace DorraVexBusinessObjects.Persistence
{
    /// <summary>
    /// NHibernate driver for Mono.Data.Sqlite. The assembly is loaded by name at run time.
    /// </summary>
    public class SqliteDriver : ReflectionBasedDriver
    {
        public SqliteDriver()
            : base("Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756",
                   "Mono.Data.Sqlite.SqliteConnection",
                   "Mono.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInSql
        {
            get { return true; }
        }

        public override bool UseNamedPrefixInParameter
        {
            get { return true; }
        }

        public override string NamedPrefix
        {
            get { return "@"; }
        }
    }
}
