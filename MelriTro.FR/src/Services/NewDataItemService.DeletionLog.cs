/*
 * Records files being marked for deletion by looking up the latest matching records and passing
 * each to the deleted-objects log. It also picks a free file name by adding a numbered suffix
 * until the name is no longer in a given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        #region public methods

        /// <summary>
        /// Returns true even when none of the ids match a record.
        /// </summary>
        public async Task<bool> LogMarkForDeletion(List<Guid> DataFileIds)
        {
            // Only rows flagged IsLatest are logged, so older versions of the same file are
            // skipped.
            List<FR_FileInfo_DataFiles> Datafiles = (List<FR_FileInfo_DataFiles>)await fileInfoDataFileRepository.GetAllAsync(y => DataFileIds.Contains(y.DataFileID) && y.IsLatest == true); // Get all the DataFileId of the Attachment and Instructions that is marked for deleted
            foreach (var item in Datafiles)
            {
                // Each file is logged at the DataFile level and under its Title.
                deletedMarkedObjectsService.LogDeletedMarkedObject(item.DataFileID, ItemLevel.DataFile, item.Title);
            }
            return true;
        }


        #endregion

        #region private methods

        private string GetFileName(string originalName, List<string> existingFileNames)
        {
            Logger.LogDebug("Entering");
            int count = 1;
            string fileName = originalName;

            // Only the candidate is lowercased, so existingFileNames must hold lowercase names for
            // a match to be found.
            while (existingFileNames.Contains(fileName.ToLower()))
            {
                Logger.LogInformation("BRANCH: Attachment file name is non-null.");
                var fileExtenstionIndex = originalName.LastIndexOf(".");
                if (fileExtenstionIndex != -1)
                {
                    // The suffix is always built from originalName, so "report.pdf" becomes
                    // "report(1).pdf", then "report(2).pdf", not "report(1)(2).pdf".
                    fileName = originalName.Substring(0, fileExtenstionIndex) + "(" + count++ + ")" +
                               originalName.Substring(fileExtenstionIndex);
                }
                else
                {
                    // With no dot, the number goes at the end: "notes" becomes "notes(1)".
                    fileName = originalName + "(" + count++ + ")";
                }
            }

            Logger.LogDebug("Exiting");
            return fileName;
        }
        #endregion

    }
}
