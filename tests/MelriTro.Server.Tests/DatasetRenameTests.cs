/*
 * Checks that an update posted under a dataset's current name, with a different Name in its body,
 * renames the stored dataset. The caller first gets the Creator role on the library through
 * FinxTestServer.Grant, and the result is read back by the dataset's id in a new context.
 */
using System;
using System.Net;
using System.Net.Http;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>A solution dataset updated under a new name.</summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void UpdatingADatasetUnderANewNameRenamesIt()
        {
            using (var finx = WithUser())
            {
                FrLibrary europe = AddLibrary(finx, "Europe", 12);
                finx.Grant(Tenant, User, europe.SSID, "Creator");
                Guid rates = AddDataset(finx, europe.id, "Rates");
                // The route names the dataset by its old name, and the body's Name carries the new
                // one.
                var updated = Call(finx, HttpMethod.Post, "api/v1/fr/library/" + europe.id + "/refsolutions/syncsubmit/updateSolutionDS/Rates",
                    "{\"Name\":\"FX rates\",\"Description\":\"Rates\",\"SolutionDatasetSchema\":[{\"FieldName\":\"Rate\",\"FieldType\":\"decimal\",\"AllowNulls\":true,\"IsVisible\":true,\"IsReadOnly\":false}]}");
                Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
                using (var db = finx.Db())
                    Assert.Equal("FX rates", db.FR_SolutionDataset.Find(rates).Name);
            }
        }
    }
}
