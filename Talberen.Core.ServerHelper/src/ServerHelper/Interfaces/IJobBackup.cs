/*
 * Contract for job backup records keyed by Guid: check, create, fetch, update status and delete.
 */
using System;

namespace Talberen.Core.ServerHelper.Interfaces
{
    public interface IJobBackup
    {
        bool IsIDExist(Guid id);

        bool CreateEntry(JobBackupData jobData);

        JobBackupData GetDataById(Guid id);

        bool UpdateStatus(JobBackupData jobData);

        bool DeleteByID(Guid id);
    }
}
