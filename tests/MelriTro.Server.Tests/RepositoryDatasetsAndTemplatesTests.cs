/*
 * Tests repository calls on datasets, templates and form items, each on a server started with its
 * user and on rows the test adds itself. AddDataset writes a named dataset with one nullable
 * decimal column straight into the database. The two dataset tests put two datasets of the same
 * name in different libraries, then delete or update one and check that the other is left as it
 * was. The last two tests store a script row by hand and then call the API: first to publish it as
 * a template without schema data, then to submit a form item that promotes a field.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// Repository (FR) calls: solution datasets of the same name in two libraries, a template
    /// published without its schema data, and a form item of a solution with promoted fields whose form was never deployed.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        /// <summary>A solution dataset of the teamspace in the library, with one column, stored as its rows.</summary>
        private static Guid AddDataset(FinxTestServer finx, Guid library, string name)
        {
            // The dataset id is made here so the column row can point back to it.
            Guid dataset = Guid.NewGuid();
            using (var db = finx.Db())
            {
                // The column row is tied to the dataset through ScriptId set to the dataset's id,
                // which is the key the update test reads columns by; both rows go in one
                // SaveChanges.
                db.FR_SolutionDataset.Add(new FR_SolutionDataset { DatasetId = dataset, Name = name, Description = name, TeamspaceId = Teamspace, TenantId = Tenant, LibraryId = library,
                    CreatedBy = User, ModifiedBy = User, Type = 1, State = 1, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow,
                    FR_FileInfo_ReferenceSchemaInfo = new[] { new FR_FileInfo_ReferenceSchemaInfo { Id = Guid.NewGuid(), ScriptId = dataset, FieldName = "Rate", FieldType = "decimal", AllowNulls = true,
                        IsVisible = true, CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedBy = User, ModifiedDate = DateTime.UtcNow } } });
                db.SaveChanges();
            }
            return dataset;
        }

        [Fact]
        public void DeletingADatasetLeavesTheDatasetOfTheSameNameInAnotherLibrary()
        {
            using (var finx = WithUser())
            {
                // Both datasets are named Rates but sit in two libraries, so only a delete that
                // keeps to the given id leaves the second one.
                Guid rates = AddDataset(finx, AddLibrary(finx, "Europe", 12).id, "Rates"), other = AddDataset(finx, AddLibrary(finx, "Asia", 12).id, "Rates");
                Assert.Equal(HttpStatusCode.OK, Call(finx, HttpMethod.Post, "api/v1/fr/dataset/" + rates + "/delete").StatusCode);
                // The remaining dataset must be the only row left in the table.
                using (var db = finx.Db())
                    Assert.Equal(new[] { other }, db.FR_SolutionDataset.Select(d => d.DatasetId).ToArray());
            }
        }

        [Fact]
        public void UpdatingADatasetKeepsTheColumnsOfTheDatasetOfTheSameNameInAnotherLibrary()
        {
            using (var finx = WithUser())
            {
                FrLibrary europe = AddLibrary(finx, "Europe", 12);
                // Only the first library's SSID gets the Creator role; the update names that
                // library by id and the dataset by its name.
                finx.Grant(Tenant, User, europe.SSID, "Creator");
                AddDataset(finx, europe.id, "Rates");
                Guid other = AddDataset(finx, AddLibrary(finx, "Asia", 12).id, "Rates");
                // The update sends a single string column, Currency, for the first library's
                // Rates; the second library's Rates must still hold only its Rate column
                // afterwards.
                var updated = Call(finx, HttpMethod.Post, "api/v1/fr/library/" + europe.id + "/refsolutions/syncsubmit/updateSolutionDS/Rates",
                    "{\"Name\":\"Rates\",\"Description\":\"Rates\",\"SolutionDatasetSchema\":[{\"FieldName\":\"Currency\",\"FieldType\":\"string\",\"FieldLength\":3,\"AllowNulls\":true,\"IsVisible\":true,\"IsReadOnly\":false}]}");
                Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
                using (var db = finx.Db())
                    Assert.Equal(new[] { "Rate" }, db.DataStoreSchemaColumns.Where(c => c.ScriptId == other).Select(c => c.FieldName).ToArray());
            }
        }

        [Fact]
        public void PublishingATemplateWithoutSchemaDataIsABadRequest()
        {
            using (var finx = WithUser())
            {
                FrLibrary rates = AddLibrary(finx, "Rates", 12);
                finx.Grant(Tenant, User, rates.SSID, "Creator");
                Guid solution = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // Unlike a dataset made by AddDataset, this script row has no schema rows
                    // attached; the publish call names it by SolutionId and title.
                    db.FR_FileInfo_ScriptFiles.Add(new FR_FileInfo_ScriptFiles { ScriptId = solution, Version = 1, State = 0, IsLatest = true, TeamspaceId = Teamspace, TenantId = Tenant, StoreId = rates.id,
                        FileName = "Currencies", ScriptType = 12, SSID = Guid.NewGuid(), CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedBy = User, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                Assert.Equal(HttpStatusCode.BadRequest, Call(finx, HttpMethod.Post, "api/v1/fr/library/" + rates.id + "/refsolutions/publish", "{\"Title\":\"Currencies\",\"SolutionId\":\"" + solution + "\"}").StatusCode);
            }
        }

        [Fact]
        public void FormItemOfASolutionWithPromotedFieldsButNoDeployedFormIsStored()
        {
            using (var finx = WithUser())
            {
                FrLibrary vendors = AddLibrary(finx, "Vendors", 102);
                finx.Grant(Tenant, User, vendors.SSID, "Creator");
                Guid library = vendors.id, solution = Guid.NewGuid();
                // The solution's script with its promoted field, and no process definition (its form was never deployed).
                using (var db = finx.Db())
                {
                    // The metadata maps the field Lines to the runtime id Lines1.
                    db.FR_FileInfo_ScriptFiles.Add(new FR_FileInfo_ScriptFiles { ScriptId = solution, Version = 1, State = 0, IsLatest = true, TeamspaceId = Teamspace, TenantId = Tenant, StoreId = library,
                        FileName = "Review", ScriptType = 10, SSID = Guid.NewGuid(), CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedBy = User, ModifiedDate = DateTime.UtcNow,
                        PropertyPromotionMetadata = "[{'name':'Lines','RuntimeId':'Lines1','sync':true}]" });
                    db.SaveChanges();
                }
                // The Lines value is plain text here, not an escaped document.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'>"
                    + "<my:Lines>20 bolts</my:Lines></my:myFields>\",\"FormDescription\":\"New\",\"SolutionName\":\"Review\",\"isNewDataItem\":true,\"Title\":\"Invoice 1\",\"SupportingFiles\":[]}").Content.ReadAsStringAsync().Result);
                // The promoted value is keyed by the RuntimeId from the metadata, so <my:Lines>20
                // bolts</my:Lines> is stored as {"Lines1":"20 bolts"}.
                using (var db = finx.Db())
                    Assert.Equal("{\"Lines1\":\"20 bolts\"}", db.FR_FileInfo_DataFiles.Single(f => f.Title == "Invoice 1").PropPromotionValues);
            }
        }
    }
}
