// Stand-in for the FinX database (FinxDB, SQL Server): not that database. EF's canonical functions that SQLite's EF6
// provider writes into the SQL by their names, which SQLite doesn't have (SQL Server has them as COUNT_BIG and DATEDIFF):
// BigCount (OData's $count=true), DiffSeconds and DiffHours (the due states of tasks and processes). System.Data.SQLite
// binds them to each connection: at its start it registers the SQLiteFunction classes of the loaded assemblies. Also NEWID().
using System;
using System.Data.SQLite;
using System.Globalization;

namespace FinxDB.Sqlite
{
    /// <summary>COUNT_BIG: the rows whose argument is not null.</summary>
    [SQLiteFunction(Name = "BigCount", Arguments = 1, FuncType = FunctionType.Aggregate)]
    public class BigCountFunction : SQLiteFunction
    {
        public override void Step(object[] args, int stepNumber, ref object contextData)
        {
            contextData = (long)(contextData ?? 0L) + (args[0] is DBNull ? 0 : 1);
        }

        public override object Final(object contextData)
        {
            return contextData ?? 0L;
        }
    }

    /// <summary>DATEDIFF(second, start, end): the second boundaries crossed from the start to the end.</summary>
    [SQLiteFunction(Name = "DiffSeconds", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class DiffSecondsFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return Diff(args, TimeSpan.TicksPerSecond);
        }

        internal static object Diff(object[] args, long unit)
        {
            if (args[0] is DBNull || args[1] is DBNull)
                return DBNull.Value;
            return Ticks(args[1]) / unit - Ticks(args[0]) / unit;
        }

        /// <summary>A date as SQLite's provider writes it (ISO 8601 text), taken as UTC when it names no offset.</summary>
        private static long Ticks(object value)
        {
            return DateTimeOffset.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcTicks;
        }
    }

    /// <summary>DATEDIFF(hour, start, end).</summary>
    [SQLiteFunction(Name = "DiffHours", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class DiffHoursFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return DiffSecondsFunction.Diff(args, TimeSpan.TicksPerHour);
        }
    }

    /// <summary>NEWID(): a new Guid, as the replacement stores Guids (text); the procedures of FinxDB.procedures.sql make their keys with it.</summary>
    [SQLiteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class NewIdFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return Guid.NewGuid().ToString();
        }
    }
}
