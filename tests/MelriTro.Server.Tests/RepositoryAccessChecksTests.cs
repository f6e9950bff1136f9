using System;
using System.Net.Http;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// The repository's lists show a user only the files of the libraries he holds the permission on, or those he made.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void DataDictionaryOfALibraryTheUserMayNotViewIsNotListed()
        {
            using (var finx = WithUser())
            {
                FrLibrary viewed = AddLibrary(finx, "Dictionaries", 9), other = AddLibrary(finx, "Other dictionaries", 9);
                finx.Grant(Tenant, User, viewed.SSID, "Viewer");
                Guid author = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    db.User.Add(new User { UserId = author, TenantId = Tenant, UserName = "CORP\\bob", DisplayName = "Bob", Email = "bob@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    // A dictionary of Bob's in each library, Alice holding View on the first only.
                    foreach (FrLibrary library in new[] { viewed, other })
                        db.FR_FileInfo_DataDictionary.Add(new FR_FileInfo_DataDictionary { DataDictionaryFileID = Guid.NewGuid(), Version = 1, TenantId = Tenant, TeamspaceId = Teamspace, StoreId = library.id,
                            FileName = library.Name, IsLatest = true, SAPClient = "100", SAPSystemID = "DEV", DictionaryType = 1, CreatedBy = author, ModifiedBy = author, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                string listed = Call(finx, HttpMethod.Get, "odata/v1/LibraryOdata/GetDataDictionaryFiles(StoreID='" + viewed.id + "')").Content.ReadAsStringAsync().Result;
                Assert.Contains("\"Title\":\"Dictionaries\"", listed);
                Assert.DoesNotContain("\"Title\":\"Other dictionaries\"", listed);
            }
        }
    }
}
