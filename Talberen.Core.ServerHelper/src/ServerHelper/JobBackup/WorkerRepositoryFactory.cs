/*
 * Chooses the job backup store for a backup source; every Type value, including "SQLITE", gives a
 * JobBackupSqlite built from the source's connection string.
 */
using System;
using Talberen.Core.ServerHelper.Interfaces;

namespace Talberen.Core.ServerHelper.JobBackup
{
    public static class WorkerRepositoryFactory
    {
        public static IJobBackup GetDaoObject(BackUpSoucre connection)
        {
            switch (connection.Type)
            {
                case "SQLITE":
                    return new JobBackupSqlite(connection.ConnectionString);
                default:
                    return new JobBackupSqlite(connection.ConnectionString);
            }

        }
    }
}
