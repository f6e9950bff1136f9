// Stand-in for the FinX database (FinxDB, SQL Server): not that database. EF's configuration of the FinX server:
// 025's FinxDbConfiguration (SQL Server) plus SQLite (System.Data.SQLite with its EF6 provider) under the invariant
// names System.Data.SQLite and System.Data.SQLite.EF6 (its connections FinxSqliteConnections), and, on SQLite, the creation
// of the missing tables at start.
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;
using MelriTro.DAL;
using MelriTro.SharedInfra;

namespace FinxDB.Sqlite
{
    /// <summary>
    /// Named by the config's entityFramework codeConfigurationType; a FinxDB connection string with
    /// providerName System.Data.SqlClient goes to SQL Server as before, one with System.Data.SQLite to SQLite.
    /// </summary>
    public class FinxSqliteConfiguration : FinxDbConfiguration
    {
        public FinxSqliteConfiguration()
        {
            // SQLite's provider services by their Instance field, as EF loads a provider named in a config file (the
            // EF6 package's SQLiteProviderFactory needs a newer System.Data.SQLite than the one that restores here).
            var provider = typeof(SQLiteProviderFactory).Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderServices");
            var services = new FinxSqliteProviderServices((DbProviderServices)provider.GetField("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null));
            SetProviderFactory("System.Data.SQLite", FinxSqliteFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetDatabaseInitializer(new FinxSqliteDatabase());
        }
    }
}
