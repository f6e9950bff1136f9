/*
 * Checks two defaults of a teamspace made through the API rather than seeded. WithFinance creates
 * a tenant through the tenant route, reads its administrator and its Type 0 administration
 * teamspace from the database, then creates a Finance teamspace as that administrator. The four
 * ids are kept in instance fields, and Call signs each request as the administrator in Finance.
 * xUnit builds a new class instance for each test, so these fields are not shared between tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// A new teamspace's defaults, as the README's setup makes them: the tenant by its first Windows call, then the
    /// teamspace `Finance` by its administrator, whose defaults FinxDB's CreateTeamspace makes with it.
    /// </summary>
    public class TeamspaceDefaultsJobsTests
    {
        /// <summary>
        /// Filled by WithFinance and read by Call, so WithFinance must run before any Call.
        /// </summary>
        private Guid tenant, admin, administration, finance;

        private HttpResponseMessage Call(FinxTestServer finx, HttpMethod method, string path, string json = null) => finx.SignedCall(method, path, tenant, finance, admin, json);

        private FinxTestServer WithFinance()
        {
            var finx = new FinxTestServer();
            var created = finx.Send(HttpMethod.Post, "api/v1/ug/Tenant/", "CORP\\setup", new StringContent("{\"SystemAdminUserName\":\"CORP\\\\alice\",\"SystemAdminDisplayName\":\"Alice\","
                + "\"SystemAdminEmail\":\"alice@corp\",\"Language\":\"en\",\"ActivationCode\":\"none\"}", Encoding.UTF8, "application/json"));
            // The tenant route answers with the new id as a JSON string, so the surrounding quotes
            // are trimmed before parsing.
            tenant = Guid.Parse(created.Content.ReadAsStringAsync().Result.Trim('"'));
            using (var db = finx.Db())
            {
                admin = db.User.Single(u => u.UserName == "CORP\\alice").UserId;
                // Single throws unless the store holds exactly one teamspace of Type 0, which is
                // the administration teamspace the tenant route made.
                administration = db.TeamSpace.Single(t => t.Type == 0).TeamSpaceId;
            }
            // The new teamspace is created from the administration teamspace and lists the
            // administrator as its only admin user. Its id is read from the TeamspaceId field of
            // the answer.
            var teamspace = finx.SignedCall(HttpMethod.Post, "api/v1/ug/Teamspaces", tenant, administration, admin, "{\"Name\":\"Finance\",\"Description\":\"Finance\",\"LanguageId\":\"en\",\"AdminUsers\":[{\"UserId\":\"" + admin + "\"}]}");
            finance = Guid.Parse(Newtonsoft.Json.Linq.JObject.Parse(teamspace.Content.ReadAsStringAsync().Result).Value<string>("TeamspaceId"));
            return finx;
        }

        [Fact]
        public void SystemUsageAnswersOnANewTeamspaceAndOnTheTenantsAdministrationTeamspace()
        {
            using (var finx = WithFinance())
            {
                var usage = Call(finx, HttpMethod.Get, "api/v1/ug/defaults/systemusage");
                Assert.Equal(HttpStatusCode.OK, usage.StatusCode);
                // A teamspace that has just been made has no usage levels, so the list is empty.
                // The administration teamspace must answer OK as well.
                Assert.Equal("{\"SystemUsageLevel\":[]}", usage.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.OK, finx.SignedCall(HttpMethod.Get, "api/v1/ug/defaults/systemusage", tenant, administration, admin).StatusCode);
            }
        }

        [Fact]
        public void StoredSolutionAnswersSuccessAndGoesToProductionAsNoReviewIsSet()
        {
            using (var finx = WithFinance())
            {
                var library = Call(finx, HttpMethod.Post, "api/v1/fr/library", "{\"Name\":\"Vendors\",\"Description\":\"Vendor solutions\",\"Type\":102}");
                // The library's id is read from the lowercase id field of the answer. The solution
                // and file ids are made here so they can be looked up afterwards.
                Guid libraryId = Guid.Parse(Newtonsoft.Json.Linq.JObject.Parse(library.Content.ReadAsStringAsync().Result).Value<string>("id")), solution = Guid.NewGuid(), file = Guid.NewGuid();
                // Submits one solution script, one script file, and that file's contents, tied
                // together by the file id. The script's FileId is the value later matched as
                // ScriptId.
                var stored = Call(finx, HttpMethod.Post, "api/v1/fr/library/" + libraryId + "/solutions/syncsubmit", "{\"ScriptInfo\":[{\"ScriptType\":\"Solution\",\"Title\":\"Vendor upload\",\"Version\":1,\"FileId\":\""
                    + solution + "\",\"StoreRefId\":\"" + libraryId + "\",\"MultipleScriptType\":\"Single\",\"PublishAsWebService\":false,\"ReviewerId\":\"" + admin + "\"}],\"ScriptFiles\":[{\"Title\":\"Main\",\"FileId\":\""
                    + file + "\",\"Description\":\"Upload\",\"SAPObject\":\"BAPI_VENDOR_CREATE\",\"DataSource\":\"Excel\"}],\"FileContents\":[{\"FileId\":\"" + file + "\",\"FileBlob\":\"VmVuZG9yO05hbWU=\"}]}");
                Assert.Equal(HttpStatusCode.OK, stored.StatusCode);
                // The submit route answers with a bare JSON true.
                Assert.Equal("true", stored.Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                {
                    // Single fails unless exactly one script row carries the submitted id.
                    // Runnable plus Active status show the script went straight to its live state.
                    var script = db.FR_FileInfo_ScriptFiles.Single(s => s.ScriptId == solution);
                    Assert.True(script.Runnable);
                    Assert.Equal((byte)MelriTro.DAL.Entities.Constants.State.Active, script.Status);
                }
            }
        }
    }
}
