// Stand-in for the FinX database (FinxDB, SQL Server): not that database. The connection that EF and the FinX code get for
// FinxDB's connection string with the provider System.Data.SQLite: a SQLite connection whose commands (FinxSqliteCommand)
// take the code's own commands as they are, its SqlParameters and its calls of FinxDB's procedures.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Threading;

namespace FinxDB.Sqlite
{
    /// <summary>The provider factory registered under System.Data.SQLite (FinxSqliteConfiguration).</summary>
    public sealed class FinxSqliteFactory : DbProviderFactory
    {
        public static readonly FinxSqliteFactory Instance = new FinxSqliteFactory();

        public override DbConnection CreateConnection() => new FinxSqliteConnection(new SQLiteConnection());

        public override DbCommand CreateCommand() => new FinxSqliteCommand();

        public override DbParameter CreateParameter() => new SqlParameter();

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new SQLiteConnectionStringBuilder();
    }

    /// <summary>A SQLite connection handing out FinxSqliteCommands.</summary>
    public sealed class FinxSqliteConnection : DbConnection
    {
        internal readonly SQLiteConnection Inner;

        public FinxSqliteConnection(SQLiteConnection inner)
        {
            Inner = inner;
            Inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        protected override DbProviderFactory DbProviderFactory => FinxSqliteFactory.Instance;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Open() => Inner.Open();

        public override void Close() => Inner.Close();

        /// <summary>
        /// A transaction locks the file for writing at its start (BEGIN IMMEDIATE), so that transactions at the same time (the
        /// scheduler's jobs) wait for each other and go on: a deferred one that has read can't wait for the lock at its first write
        /// (SQLITE_BUSY: the writer's commit waits for its read lock), and both fail after the 30-s timeout (SQL Server locks rows,
        /// SQLite the whole file). One begun inside the call's own open transaction, where the code reads through a context of its
        /// own, is deferred: it locks the file at its first write, so that those reads don't wait for the call's own lock.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            bool inside = FinxSqliteTransaction.Current.Value?.Open == true;
            var transaction = new FinxSqliteTransaction(this, Inner.BeginTransaction(inside));
            if (!inside)
                FinxSqliteTransaction.Current.Value = transaction;
            return transaction;
        }

        protected override DbCommand CreateDbCommand() => new FinxSqliteCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A SQLite transaction that names the FinxSqliteConnection as its connection.</summary>
    public sealed class FinxSqliteTransaction : DbTransaction
    {
        /// <summary>The call's transaction that holds the file's write lock (AsyncLocal: it flows into the call's awaits and tasks).</summary>
        internal static readonly AsyncLocal<FinxSqliteTransaction> Current = new AsyncLocal<FinxSqliteTransaction>();
        private readonly FinxSqliteConnection connection;
        internal readonly SQLiteTransaction Inner;
        internal bool Open = true;

        internal FinxSqliteTransaction(FinxSqliteConnection connection, SQLiteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit()
        {
            Inner.Commit();
            Open = false;
        }

        public override void Rollback()
        {
            Inner.Rollback();
            Open = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            Open = false;
            base.Dispose(disposing);
        }
    }
}
