/*
 * Checks that saving a new version of a released form solution gives the new script row the ID of
 * the newly added package. Both repositories keep what is passed to their Add, so the two can be
 * compared after UpdateSolutionFileAsync runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        public async Task ANewVersionOfAReleasedFormSolutionLinksItsNewScriptToTheNewPackage()
        {
            Guid tenant = Guid.NewGuid(), teamspace = Guid.NewGuid();
            var script = new FR_FileInfo_ScriptFiles { ScriptId = Guid.NewGuid(), TenantId = tenant, TeamspaceId = teamspace, IsLatest = true, Version = 1, FileName = "Vendors" };
            var stored = new FR_FileInfo_ComposerPkg { ComposerPkgID = Guid.NewGuid(), IsLatest = true, Status = 1, Version = 1, FileName = "Vendors", WorkflowType = (short)LibraryType.FormSolution,
                ExcelSolutionId = script.ScriptId, LibraryId = Guid.NewGuid() };
            FR_FileInfo_ComposerPkg addedPackage = null;
            // GetSingle returns the released package, the package handed to Add is captured and
            // returned, and SaveChangesAsync reports one row.
            var packages = Fake<IComposerPackageRepository>.Of((m, a) =>
                m == "GetSingle" ? Task.FromResult(stored) : m == "Add" ? addedPackage = (FR_FileInfo_ComposerPkg)a[0] : m == "SaveChangesAsync" ? Task.FromResult(1) : (object)null);
            var addedScripts = new List<FR_FileInfo_ScriptFiles>();
            var scripts = Fake<IFileInfoScriptRepository>.Of((m, a) =>
            {
                if (m == "Add") addedScripts.Add((FR_FileInfo_ScriptFiles)a[0]);
                // Get filters the single script by the service's condition; any other call returns
                // its first argument, or null when it has none.
                return m == "Get" ? new AsyncRows<FR_FileInfo_ScriptFiles>(new[] { script }, a[0]) : m == "SaveChangesAsync" ? Task.FromResult(1) : a.FirstOrDefault();
            });
            // The FinxContext is empty here, so tenant and teamspace are given only on the
            // SolutionFile.
            var service = new SolutionService(scripts, new FinxContext(), NullLogger<SolutionService>.Instance, null, null, null, null, null, null, null, null, null, packages, null, null, null, null);

            await service.UpdateSolutionFileAsync(new SolutionFile { FileContent = "<form/>", WorkflowType = LibraryType.FormSolution, TenantId = tenant, TeamspaceID = teamspace,
                ComposerPkgID = stored.ComposerPkgID }, stored.ComposerPkgID);

            // Single() also fails the test when the service adds no script or adds more than one.
            Assert.Equal(addedPackage.ComposerPkgID, addedScripts.Single().ComposerPkgID);
        }
    }
}
