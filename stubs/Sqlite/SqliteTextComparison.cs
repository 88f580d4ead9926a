// Stands in for the SQL Server Compact provider (System.Data.SqlServerCe): its default collation ignores case for every letter, umlauts included; SQLite's own NOCASE and LIKE do so for ASCII letters only.
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace DorraVexBusinessObjects.Persistence
{
    // Mono.Data.Sqlite binds every class with a SqliteFunction attribute, in the loaded assemblies that
    // reference it, to each connection it opens.

    /// <summary>
    /// Replaces SQLite's NOCASE collation, which DorraVex_DB.sql gives every text column: = and order by ignore case.
    /// </summary>
    [SqliteFunction(Name = "NOCASE", FuncType = FunctionType.Collation)]
    public class SqliteNoCaseCollation : SqliteFunction
    {
        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
        }
    }

    /// <summary>
    /// Replaces SQLite's LIKE (X LIKE Y calls like(Y, X)): % and _ as wildcards, case ignored.
    /// </summary>
    [SqliteFunction(Name = "like", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class SqliteLikeFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is System.DBNull || args[1] is System.DBNull)
            {
                return null;
            }
            string pattern = "^" + Regex.Escape(args[0].ToString()).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(args[1].ToString(), pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline) ? 1 : 0;
        }
    }
}
