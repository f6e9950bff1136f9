/*
 * Stores ROI log documents per product, syncs a site's unsynced logs, and marks single entries as
 * synced.
 */
using System.Collections.Generic;
using Talberen.Core.ServerHelper.Enums;

namespace Talberen.Core.ServerHelper.Interfaces
{
    public interface IROIBackup
    {
        bool InsertLog(List<string> logDoc, string product);
        void SyncUnsyncedRoiLogs(string SiteGuid);
        void UpdateRecordEntryAsSynced(string logID, string product);
    }
}
