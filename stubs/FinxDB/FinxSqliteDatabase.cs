// Stand-in for the FinX database (FinxDB, SQL Server): not that database. Makes on SQLite the tables of the FinX model
// that are missing, as EF's initializer makes them on SQL Server (text compared ignoring case, as FinxDB's collation
// does), its views from FinxDB.views.sql, and on a new file adds the rows of FinxDB.rows.sql. FinxDB's stored procedures
// are FinxDB.procedures.sql's blocks (FinxSqliteCommand).
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using MelriTro.DAL;

namespace FinxDB.Sqlite
{
    /// <summary>
    /// Unlike EF's CreateDatabaseIfNotExists, which makes no table in a database that already
    /// exists, this initializer adds each missing table to an existing SQLite file; a table already
    /// there is left as it is, even when its columns differ from the model.
    /// </summary>
    public class FinxSqliteDatabase : IDatabaseInitializer<FinxDbContext>
    {
        public void InitializeDatabase(FinxDbContext context)
        {
            if (!(context.Database.Connection is FinxSqliteConnection))
            {
                new CreateDatabaseIfNotExists<FinxDbContext>().InitializeDatabase(context);
                return;
            }
            var container = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace.GetItems<EntityContainer>(DataSpace.SSpace).Single();
            var existing = new HashSet<string>(context.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type IN ('table', 'view')"), StringComparer.OrdinalIgnoreCase);
            string views = Resource("FinxDB.views.sql");
            foreach (EntitySet set in container.EntitySets.Where(s => !existing.Contains(s.Table ?? s.Name) && !views.Contains("CREATE VIEW IF NOT EXISTS " + Quote(s.Table ?? s.Name) + " ")))
            {
                string table = Quote(set.Table ?? set.Name);
                var keys = set.ElementType.KeyMembers.Select(k => k.Name).ToList();
                Func<EdmProperty, bool> counter = p => p.IsStoreGeneratedIdentity && (p.PrimitiveType.ClrEquivalentType == typeof(long) || p.PrimitiveType.ClrEquivalentType == typeof(int));
                // An identity key of integers is SQLite's rowid, which EF reads back after the insert (last_insert_rowid()).
                bool rowidKey = keys.Count == 1 && counter(set.ElementType.Properties[keys[0]]);
                var columns = new List<string>();
                var filled = new List<string>();
                var versions = new List<string>();
                foreach (EdmProperty column in set.ElementType.Properties)
                {
                    string type = column.TypeUsage.EdmType.Name;
                    if (rowidKey && column.Name == keys[0])
                    {
                        columns.Add(Quote(column.Name) + " integer PRIMARY KEY AUTOINCREMENT");
                        continue;
                    }
                    // What SQL Server generates (identity counters, rowversion) a trigger fills in after the insert.
                    string fill = type == "rowversion" ? "randomblob(8)" : counter(column) ? "NEW.rowid" : null;
                    if (fill != null)
                        filled.Add(Quote(column.Name) + " = " + fill);
                    if (type == "rowversion")
                        versions.Add(Quote(column.Name) + " = " + fill);
                    columns.Add(Quote(column.Name) + " " + type + (column.Nullable || fill != null ? "" : " NOT NULL")
                        + (column.PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.String ? " COLLATE NOCASE" : ""));
                }
                if (!rowidKey)
                    columns.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(Quote)) + ")");
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "CREATE TABLE " + table + " (" + string.Join(", ", columns) + ")");
                if (filled.Count > 0)
                    context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction,
                        "CREATE TRIGGER " + Quote(set.Name + "_generated") + " AFTER INSERT ON " + table + " BEGIN UPDATE " + table + " SET " + string.Join(", ", filled) + " WHERE rowid = NEW.rowid; END");
                if (versions.Count > 0)
                    context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction,
                        "CREATE TRIGGER " + Quote(set.Name + "_rowversion") + " AFTER UPDATE ON " + table + " BEGIN UPDATE " + table + " SET " + string.Join(", ", versions) + " WHERE rowid = NEW.rowid; END");
            }
            context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, views);
            if (existing.Count == 0)
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, Resource("FinxDB.rows.sql"));
        }

        private static string Resource(string name)
        {
            using (var text = new StreamReader(typeof(FinxSqliteDatabase).Assembly.GetManifestResourceStream(name)))
                return text.ReadToEnd();
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
