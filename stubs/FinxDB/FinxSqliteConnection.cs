// Stand-in for the FinX database (FinxDB, SQL Server): not that database. The connection that EF and the FinX code get for
// FinxDB's connection string with the provider System.Data.SQLite: a SQLite connection whose commands (FinxSqliteCommand)
// take the code's own commands as they are, its SqlParameters and its calls of FinxDB's procedures.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;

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
        /// A deferred transaction: it locks the file at its first write, so that another connection may still read in between, as
        /// the code does inside a transaction through a context of its own (SQL Server locks rows, SQLite the whole file).
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new FinxSqliteTransaction(this, Inner.BeginTransaction(true));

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
        private readonly FinxSqliteConnection connection;
        internal readonly SQLiteTransaction Inner;

        internal FinxSqliteTransaction(FinxSqliteConnection connection, SQLiteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
