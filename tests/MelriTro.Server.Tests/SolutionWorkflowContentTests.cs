/*
 * Checks that reading a solution's workflow content returns the bytes of its stored package file.
 * A package row with a solution-file blob is added straight to FinxDB under a library the caller
 * may create in. The GET answer must then carry the blob's text as FileContent.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>A solution's workflow package read with its content.</summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void SolutionsWorkflowIsReadWithItsContent()
        {
            using (var finx = WithUser())
            {
                FrLibrary vendors = AddLibrary(finx, "Vendors", 102);
                finx.Grant(Tenant, User, vendors.SSID, "Creator");
                Guid package = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // The blob goes in with the package row through its navigation property, so
                    // the one SaveChanges below stores both; its bytes are UTF-8 text that the
                    // assertion at the end expects back in the JSON.
                    db.FR_FileInfo_ComposerPkg.Add(new FR_FileInfo_ComposerPkg { ComposerPkgID = package, TenantId = Tenant, TeamspaceID = Teamspace, LibraryId = vendors.id, State = 101, IsLatest = true,
                        Version = 1, Status = 0, FileName = "Review", CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedBy = User, ModifiedDate = DateTime.UtcNow,
                        FR_FileBlob_SolutionFiles = new FR_FileBlob_SolutionFiles { FileID = Guid.NewGuid(), FileContent = Encoding.UTF8.GetBytes("<SolutionModel/>") } });
                    db.SaveChanges();
                }
                var answer = Call(finx, HttpMethod.Get, "api/v1/fr/library/" + vendors.id + "/solutions/" + package + "/workflow/content");
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Contains("\"FileContent\":\"<SolutionModel/>\"", answer.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
