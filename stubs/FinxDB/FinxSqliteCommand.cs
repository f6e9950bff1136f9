// Stand-in for the FinX database (FinxDB, SQL Server): not that database. The commands of the SQLite replacement: they take
// any DbParameter (the code's SqlParameters, with or without '@'), run `exec Name @a, @b OUT` texts and StoredProcedure commands
// as the procedure's SQLite block of FinxDB.procedures.sql, write a procedure's outputs back into the caller's parameters, and
// read values back as the types the callers ask for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FinxDB.Sqlite
{
    /// <summary>
    /// FinxDB's procedures in SQLite form: FinxDB.procedures.sql, one block a procedure from its line `-- PROCEDURE Name` (lines
    /// `-- PROCEDURE Name` that follow each other name one block).
    /// A block's `@name` is the caller's parameter of that name (a block parameter the caller doesn't pass is null); a SELECT
    /// whose columns are all named `@name` writes its row into the caller's output parameters; a DataTable value is the temp
    /// table named as its parameter.
    /// </summary>
    internal static class FinxSqliteProcedures
    {
        private static readonly Regex Exec = new Regex(@"^\s*exec(?:ute)?\s+((?:\[?\w+\]?\.)?\[?\w+\]?)", RegexOptions.IgnoreCase);

        private static readonly Lazy<Dictionary<string, string>> Blocks = new Lazy<Dictionary<string, string>>(() =>
        {
            string text;
            using (var file = new StreamReader(typeof(FinxSqliteProcedures).Assembly.GetManifestResourceStream("FinxDB.procedures.sql")))
                text = file.ReadToEnd();
            var blocks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var names = new List<string>();
            foreach (string[] block in Regex.Split(text, @"^-- PROCEDURE\s+", RegexOptions.Multiline).Skip(1).Select(block => block.Split(new[] { '\n' }, 2)))
            {
                names.Add(block[0].Trim());
                if (block.Length == 1 || block[1].Trim().Length == 0)
                    continue;
                names.ForEach(name => blocks[name] = block[1]);
                names.Clear();
            }
            return blocks;
        });

        /// <summary>The procedure a command calls, or null for any other SQL.</summary>
        internal static string Name(DbCommand command)
        {
            string name = command.CommandType == CommandType.StoredProcedure ? command.CommandText : Exec.Match(command.CommandText).Groups[1].Value;
            return name.Length == 0 ? null : name.Split('.').Last().Trim().Trim('[', ']');
        }

        internal static string Text(string name)
        {
            if (!Blocks.Value.TryGetValue(name, out string block))
                throw new InvalidOperationException("FinxDB's procedure " + name + " is not in the SQLite replacement (stubs/FinxDB/FinxDB.procedures.sql).");
            return block;
        }

        /// <summary>A parameter's name as SQLite binds it: '@' and the caller's name without its '@' and spaces.</summary>
        internal static string Key(string name) => "@" + name.Trim().TrimStart('@');
    }

    public sealed class FinxSqliteCommand : DbCommand, ICloneable
    {
        private readonly FinxSqliteParameterCollection parameters = new FinxSqliteParameterCollection();

        public override string CommandText { get; set; } = "";

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection => parameters;

        /// <summary>
        /// Does nothing in this stub, whereas SqlCommand.Cancel asks the server to stop the command
        /// that is running.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Does nothing in this stub, whereas SqlCommand.Prepare makes a prepared version of the
        /// command on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new SqlParameter();

        public object Clone()
        {
            var clone = new FinxSqliteCommand { CommandText = CommandText, CommandTimeout = CommandTimeout, CommandType = CommandType, Connection = Connection, Transaction = Transaction };
            clone.parameters.AddRange(parameters.Cast<DbParameter>().Select(p => (DbParameter)((ICloneable)p).Clone()).ToArray());
            return clone;
        }

        public override int ExecuteNonQuery()
        {
            using (var reader = (FinxSqliteDataReader)ExecuteDbDataReader(CommandBehavior.Default))
            {
                reader.Close();
                return reader.RecordsAffected;
            }
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
                return reader.Read() ? reader.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var connection = ((FinxSqliteConnection)Connection).Inner;
            var transaction = ((FinxSqliteTransaction)Transaction)?.Inner;
            string procedure = FinxSqliteProcedures.Name(this);
            var command = new SQLiteCommand(procedure == null ? CommandText : FinxSqliteProcedures.Text(procedure), connection, transaction) { CommandTimeout = CommandTimeout };
            var tables = new List<string>();
            foreach (DbParameter parameter in parameters)
            {
                string key = parameter.ParameterName.Length == 0 ? null : FinxSqliteProcedures.Key(parameter.ParameterName);
                // SQL Server would receive the DataTable as a table-valued parameter. Here its
                // rows are copied into a temp table named after the parameter without its '@', and
                // that table is dropped when the reader closes.
                if (parameter.Value is DataTable table)
                    tables.Add(Fill(connection, transaction, key.Substring(1), table));
                else
                    command.Parameters.Add(new SQLiteParameter(key, parameter.DbType) { Value = parameter.Direction == ParameterDirection.Output ? DBNull.Value : Plain(parameter.Value) });
            }
            if (procedure != null)
                foreach (string key in Regex.Matches(command.CommandText, @"@\w+").Cast<Match>().Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                    if (!command.Parameters.Contains(key) && !tables.Contains(key.Substring(1), StringComparer.OrdinalIgnoreCase))
                        command.Parameters.Add(new SQLiteParameter(key, (object)DBNull.Value));
            return new FinxSqliteDataReader(command.ExecuteReader(behavior), parameters.Cast<DbParameter>().ToList(), () =>
            {
                foreach (string table in tables)
                    new SQLiteCommand("DROP TABLE temp.\"" + table + "\"", connection, transaction).ExecuteNonQuery();
            });
        }

        private static object Plain(object value) => value == null ? DBNull.Value : value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;

        /// <summary>A table-valued parameter as a temp table of its columns and rows.</summary>
        private static string Fill(SQLiteConnection connection, SQLiteTransaction transaction, string name, DataTable table)
        {
            var columns = table.Columns.Cast<DataColumn>().ToList();
            new SQLiteCommand("CREATE TEMP TABLE \"" + name + "\" (" + string.Join(", ", columns.Select(c => "\"" + c.ColumnName + "\"")) + ")", connection, transaction).ExecuteNonQuery();
            foreach (DataRow row in table.Rows)
            {
                var insert = new SQLiteCommand("INSERT INTO temp.\"" + name + "\" VALUES (" + string.Join(", ", columns.Select((c, i) => "@c" + i)) + ")", connection, transaction);
                for (int i = 0; i < columns.Count; i++)
                    insert.Parameters.AddWithValue("@c" + i, Plain(row[i]));
                insert.ExecuteNonQuery();
            }
            return name;
        }
    }

    /// <summary>The parameters of a FinxSqliteCommand: any DbParameter.</summary>
    public sealed class FinxSqliteParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;

        public override object SyncRoot => items;

        /// <summary>
        /// Takes any DbParameter, unlike SqlParameterCollection.Add(object), which throws
        /// InvalidCastException for anything but a SqlParameter.
        /// </summary>
        public override int Add(object value)
        {
            items.Add((DbParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear() => items.Clear();

        public override bool Contains(object value) => items.Contains(value);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => items.GetEnumerator();

        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);

        public override int IndexOf(string parameterName) => items.FindIndex(p => FinxSqliteProcedures.Key(p.ParameterName).Equals(FinxSqliteProcedures.Key(parameterName), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);

        public override void Remove(object value) => items.Remove((DbParameter)value);

        public override void RemoveAt(int index) => items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => items[index];

        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => items[index] = value;

        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }

    /// <summary>
    /// SQLite's reader, whose typed reads convert the stored value (text, integer) to the type asked for, as the callers read
    /// SQL Server's typed columns; a datetimeoffset column (stored as text) reads back as DateTimeOffset. A result set whose
    /// columns all start with '@' is a procedure's outputs: it is written into the caller's parameters and skipped.
    /// </summary>
    public sealed class FinxSqliteDataReader : DbDataReader
    {
        private readonly SQLiteDataReader inner;
        private readonly List<DbParameter> parameters;
        private readonly Action closed;
        private bool ended;
        private int affected = -1;

        internal FinxSqliteDataReader(SQLiteDataReader inner, List<DbParameter> parameters, Action closed)
        {
            this.inner = inner;
            this.parameters = parameters;
            this.closed = closed;
            SkipOutputs();
        }

        /// <summary>Writes the output sets at the reader's place into the parameters; false when no result set is left.</summary>
        private bool SkipOutputs()
        {
            while (inner.FieldCount > 0 && Enumerable.Range(0, inner.FieldCount).All(i => inner.GetName(i).StartsWith("@")))
            {
                if (inner.Read())
                    for (int i = 0; i < inner.FieldCount; i++)
                    {
                        DbParameter parameter = parameters.FirstOrDefault(p => FinxSqliteProcedures.Key(p.ParameterName).Equals(inner.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (parameter != null)
                            parameter.Value = Output(inner.GetValue(i), parameter.DbType);
                    }
                if (!inner.NextResult())
                    return !(ended = true);
            }
            return true;
        }

        private static object Output(object value, DbType type)
        {
            if (value is DBNull)
                return value;
            switch (type)
            {
                case DbType.Boolean: return Convert<bool>(value);
                case DbType.Int16: return Convert<short>(value);
                case DbType.Int32: return Convert<int>(value);
                case DbType.Guid: return Convert<Guid>(value);
                default: return value;
            }
        }

        private static T Convert<T>(object value)
        {
            if (value is T same)
                return same;
            if (typeof(T) == typeof(Guid))
                return (T)(object)(value is byte[] bytes ? new Guid(bytes) : Guid.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture)));
            if (typeof(T) == typeof(bool) && value is string text)
                return (T)(object)(long.TryParse(text, out long number) ? number != 0 : bool.Parse(text));
            if (typeof(T) == typeof(DateTimeOffset))
                return (T)(object)DateTimeOffset.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private T Get<T>(int ordinal) => Convert<T>(inner.GetValue(ordinal));

        public override object GetValue(int ordinal)
        {
            object value = inner.GetValue(ordinal);
            return value is string && "datetimeoffset".Equals(inner.GetDataTypeName(ordinal), StringComparison.OrdinalIgnoreCase) ? Convert<DateTimeOffset>(value) : value;
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        /// <summary>
        /// This and the typed reads below convert the stored value to the type asked for: the text
        /// "1" read by GetBoolean gives true, and an integer read by GetDecimal gives a decimal.
        /// SqlDataReader converts nothing and throws InvalidCastException when the column is not of
        /// the type read.
        /// </summary>
        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);

        public override byte GetByte(int ordinal) => Get<byte>(ordinal);

        public override char GetChar(int ordinal) => Get<char>(ordinal);

        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);

        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);

        public override double GetDouble(int ordinal) => Get<double>(ordinal);

        public override float GetFloat(int ordinal) => Get<float>(ordinal);

        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);

        public override short GetInt16(int ordinal) => Get<short>(ordinal);

        public override int GetInt32(int ordinal) => Get<int>(ordinal);

        public override long GetInt64(int ordinal) => Get<long>(ordinal);

        public override string GetString(int ordinal) => Get<string>(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);

        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);

        public override string GetName(int ordinal) => inner.GetName(ordinal);

        public override int GetOrdinal(string name) => inner.GetOrdinal(name);

        public override DataTable GetSchemaTable() => inner.GetSchemaTable();

        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override int FieldCount => ended ? 0 : inner.FieldCount;

        public override bool HasRows => !ended && inner.HasRows;

        public override bool IsClosed => inner.IsClosed;

        public override int RecordsAffected => affected >= 0 ? affected : inner.RecordsAffected;

        public override int Depth => inner.Depth;

        public override bool Read() => !ended && inner.Read();

        public override bool NextResult() => !ended && (inner.NextResult() ? SkipOutputs() : !(ended = true));

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        /// <summary>Runs the rest of the procedure, so that its outputs reach the caller's parameters.</summary>
        public override void Close()
        {
            if (inner.IsClosed)
                return;
            while (NextResult())
            {
            }
            affected = inner.RecordsAffected;
            inner.Close();
            closed();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
