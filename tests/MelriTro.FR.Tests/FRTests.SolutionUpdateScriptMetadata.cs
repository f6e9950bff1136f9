/*
 * Checks that UpdateSolutionFileAsync refuses a package version that is no longer the latest, and
 * that it leaves the linked script row as it was. The package repository answers GetSingle with
 * that older package. The script repository serves its one script through AsyncRows, filtered by
 * whatever condition the service passes to Get.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Services;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using Xunit;

namespace MelriTro.FR.Tests
{
    public partial class FRTests
    {
        [Fact]
        public async Task AnUpdateOfAnOlderSolutionVersionLeavesItsScriptAsItWas()
        {
            var context = new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid(), LoggedInUserId = Guid.NewGuid() };
            var script = new FR_FileInfo_ScriptFiles { ScriptId = Guid.NewGuid(), TenantId = context.TenantId.Value, TeamspaceId = context.TeamspaceId.Value, StoreId = Guid.NewGuid(), IsLatest = true, State = 0, Version = 1, FileName = "Vendors" };
            // IsLatest false marks this package as an older version, and ExcelSolutionId and
            // LibraryId tie it to the script row above.
            var stored = new FR_FileInfo_ComposerPkg { ComposerPkgID = Guid.NewGuid(), IsLatest = false, Status = 1, Version = 1, FileName = "Vendors", WorkflowType = (short)LibraryType.Solutions,
                ExcelSolutionId = script.ScriptId, LibraryId = script.StoreId };
            var packages = Fake<IComposerPackageRepository>.Of((m, a) => m == "GetSingle" ? Task.FromResult(stored) : (object)null);
            // Get returns the script if the service's condition matches it, SaveChangesAsync
            // reports one row, and any other call returns its first argument.
            var scripts = Fake<IFileInfoScriptRepository>.Of((m, a) => m == "Get" ? new AsyncRows<FR_FileInfo_ScriptFiles>(new[] { script }, a[0]) : m == "SaveChangesAsync" ? Task.FromResult(1) : a[0]);
            var service = new SolutionService(scripts, context, NullLogger<SolutionService>.Instance, null, null, null, null, null, null, null, null, null, packages, null, null, null, null);

            var response = await service.UpdateSolutionFileAsync(new SolutionFile { FileContent = "<solution/>", WorkflowType = LibraryType.Solutions }, stored.ComposerPkgID);

            Assert.Equal(ResponseStatus.INVALID_DATA, response.ResponseStatus);
            // ModifiedBy staying null shows that the refused update did not stamp the script row.
            Assert.Null(script.ModifiedBy);
        }
    }
}
