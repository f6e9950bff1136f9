/*
 * Tests of the user-and-group module's services and controllers, each building its object by hand
 * with only the collaborators the case reaches and null for the rest. They cover the SAML login
 * redirect, the licence server's online check, licence move processing, host detail defaults, the
 * OData model, scheduler job detail reads, group lookup by name across teamspaces, and auditing
 * when groups are removed from a user. Tests that touch HttpContext.Current set it first to a
 * request at the endpoint's own URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using Microsoft.AspNet.OData.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.OData.Edm;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.UG.Controllers;
using MelriTro.UG.OrderProcessing;
using MelriTro.UG.Services;
using Xunit;

namespace MelriTro.UG.Tests
{
    public partial class UGTests
    {
        [Fact]
        public void SamlLoginSendsTheUserToTheIdentityProviderWithTheDeflatedAuthnRequest()
        {
            // The expected AssertionConsumerServiceURL is this URL with its last segment samlLogin
            // replaced by SamlReturn, so the host and path here fix the value asserted below.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/svr/api/v1/ug/auth/samlLogin", ""), new HttpResponse(new StringWriter()));
            var identity = new IdentityConfigurations();
            // The request template holds the #ID, #Destination and #AssertionConsumerServiceURL
            // placeholders; the assertions show #Destination filled from the configuration row
            // keyed by that placeholder and the consumer URL from the request.
            identity.Rows.Add(new IdentityConfiguration { Key = "saml2pxmlFormat", Value = "<samlp:AuthnRequest ID=\"#ID\" Destination=\"#Destination\" AssertionConsumerServiceURL=\"#AssertionConsumerServiceURL\"/>" });
            identity.Rows.Add(new IdentityConfiguration { Key = "#Destination", Value = "https://idp.test/adfs/ls" });
            var controller = new AuthController(null, new FinxContext(), NullLogger<AuthController>.Instance, identity)
            {
                Request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/svr/api/v1/ug/auth/samlLogin"),
                Configuration = new HttpConfiguration()
            };

            // samlLogin answers Ok with the redirect Uri as its content; the cast fails the test
            // if any other result type comes back.
            var redirect = ((OkNegotiatedContentResult<Uri>)controller.samlLogin(new LoginRequestModel { ApplicationName = "APP" })).Content;

            Assert.StartsWith("https://idp.test/adfs/ls?SAMLRequest=", redirect.AbsoluteUri);
            // The SAMLRequest value is base64 of raw deflate data, so it is decoded and then
            // inflated with DeflateStream to read the filled-in request XML.
            var deflated = Convert.FromBase64String(HttpUtility.ParseQueryString(redirect.Query)["SAMLRequest"]);
            string request = new StreamReader(new DeflateStream(new MemoryStream(deflated), CompressionMode.Decompress)).ReadToEnd();
            Assert.Contains("AssertionConsumerServiceURL=\"http://localhost/svr/api/v1/ug/auth/SamlReturn\"", request);
            Assert.Contains("Destination=\"https://idp.test/adfs/ls\"", request);
        }

        [Fact]
        public void ConnectIsOfflineWhenTheLicenceServerIsNotThere()
        {
            var configuration = new SystemConfigurations();
            // The connect service URL points at a local address where the test expects nothing to
            // answer.
            configuration.Rows.Add(new SystemConfiguration { ConfigKey = SystemConfigurationkeys.CloudConnectServiceUrl, ConfigValue = "http://127.0.0.1:9/connect/" });
            var licenseService = new LicenseService(NullLoggerFactory.Instance, new FinxContext(), null, null, null, null, null, null, null, configuration);

            var online = licenseService.IsConnectOnline();

            // Reading Result would throw if the task faulted, so the check requires
            // IsConnectOnline to answer false rather than fail when the server cannot be reached.
            Assert.False(online.Result);
        }

        [Fact]
        public void LicenceMovesWithoutLicencesAreRefused()
        {
            var processor = new OrderProcessor(NullLoggerFactory.Instance, null, new FinxContext(), null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            // The update names an account but holds no licence element, which is the case
            // ProcessLicenseMovesXml refuses.
            string movesXml = "<OnPremiseUpdate xmlns=\"http://talberen.com/licensing/onpremiseupdate/v1\"><AccountDetails CRMAccountId=\"A-1\" CRMAccountName=\"Acme\" /></OnPremiseUpdate>";

            var result = processor.ProcessLicenseMovesXml(movesXml);

            Assert.False(result.IsProvisioningSuccessful);
            // The refusal message is compared exactly, so any change to its wording breaks this
            // test.
            Assert.Equal("licenses null", result.Message);
        }

        [Fact]
        public void HostDetailsReportWindowsWhenNoAuthTypeIsConfigured()
        {
            // With a null first collaborator and an arbitrary host name, GetByHostName still has
            // to answer Success.
            var hostDetails = new HostDetailsService(null, NullLogger<HostDetailsService>.Instance).GetByHostName("node1").Result;

            Assert.Equal(ResponseStatus.Success, hostDetails.ResponseStatus);
            // WINDOWS is the auth type reported when nothing configures another one.
            Assert.Equal((short)enumAuthMode.WINDOWS, hostDetails.Result.AuthType);
        }

        [Fact]
        public void TheODataModelHoldsTheOdataUGSetAndItsFunctions()
        {
            var builder = new ODataConventionModelBuilder();
            UGServiceRegistration.RegisterOdata(builder);
            IEdmModel model = builder.GetEdmModel();

            Assert.NotNull(model.EntityContainer.FindEntitySet("OdataUG"));
            // Every function in this model comes from RegisterOdata, so adding or removing one
            // there changes this count of 27.
            Assert.Equal(27, model.SchemaElements.OfType<IEdmFunction>().Count());
        }

        [Fact]
        public void JobDetailReadsTheJobAndLeavesItAsItWas()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/svr/api/v1/ug/scheduler/getDetail", ""), new HttpResponse(new StringWriter()));
            var jobs = new SchedulerJobs();
            // StartDate has an unspecified kind and FrequencyRule is a daily rule; both are
            // checked afterwards to show that reading the detail leaves the stored row unchanged.
            var job = new SchedulerJobDetails { ID = Guid.NewGuid(), JobName = "Vendors.xlsx", Type = "AutoRun", Comments = "", Status = 0, StartDate = new DateTime(2030, 1, 7, 9, 30, 0), FrequencyRule = "FREQ=Daily;WKST=SU;" };
            jobs.Rows.Add(job);
            // The service reads jobs from the table passed as its last argument.
            var controller = new SchedulerController(new SchedulerService(new FinxContext(), NullLogger<SchedulerService>.Instance, null, null, null, jobs), new FinxContext());

            var detail = controller.GetJobDetail(new SchedulerJobUpdateModel { JobId = job.ID.ToString() }).Result;

            Assert.Equal(new DateTime(2030, 1, 7, 9, 30, 0), job.StartDate);
            Assert.Equal("FREQ=Daily;WKST=SU;", job.FrequencyRule);
            // The detail comes back as a queryable of SystemJobDetailsGet that must hold exactly
            // one element, named after the job.
            Assert.Equal("Vendors.xlsx", Assert.Single(((OkNegotiatedContentResult<IQueryable<SystemJobDetailsGet>>)detail).Content).JobName);
        }

        [Fact]
        public void GroupByNameIsTheTeamspacesOwnWhenAnotherTeamspaceHasAGroupOfThatName()
        {
            Guid tenant = Guid.NewGuid();
            var finance = new TeamSpace { TeamSpaceId = Guid.NewGuid(), SSID = Guid.NewGuid() };
            var groups = new Groups();
            // Two teamspace-scoped groups share the name Approvers, one under an unrelated SSID
            // and one under the finance teamspace's SSID, so a match on the name alone could pick
            // either.
            foreach (Guid ssid in new[] { Guid.NewGuid(), finance.SSID })
                groups.Rows.Add(new Group { GroupId = Guid.NewGuid(), Name = "Approvers", TenantId = tenant, SSID = ssid, Scope = (int)EnumGroupScope.Teamspace });
            // The context's TeamspaceId is finance's and the teamspace repository answers with
            // finance, which ties the lookup to finance.SSID.
            var service = new GroupService(groups, null, new FinxContext { TenantId = tenant, TeamspaceId = finance.TeamSpaceId }, NullLogger<GroupService>.Instance,
                null, Fake<ITeamSpaceRepository>.Of((m, a) => Task.FromResult(finance)), null, null, null);

            var found = service.GetByName("Approvers").Result;

            // The SSID, not the name, tells the two groups apart.
            Assert.Equal(finance.SSID, found.Result.SSID);
        }

        [Fact]
        public void RemovingGroupsFromAUserIsAuditedUnderThatUser()
        {
            var group = new Group { GroupId = Guid.NewGuid(), Name = "Approvers" };
            var user = new User { UserId = Guid.NewGuid(), Groups = new List<Group> { group } };
            var groups = new Groups();
            groups.Rows.Add(group);
            var audit = new AuditEntries();
            // The user repository answers with this same user object, so a removal made by the
            // service shows in user.Groups; the audit entries' ResourceIds are read afterwards.
            var service = new UserService(Fake<IUserRepository>.Of((m, a) => Task.FromResult(user)), new FinxContext(), null, groups, NullLogger<UserService>.Instance,
                null, null, null, null, null, null, null, null, null, null, null, null, null, audit, null, null, null);

            // Wait lets the task finish before the assertions read user.Groups and the audit
            // entries.
            service.DeleteGroupsToUser(new[] { group.GroupId }, user.UserId).Wait();

            Assert.Empty(user.Groups);
            // Exactly one resource id is audited, and it is the user's id rather than the group's.
            Assert.Equal(user.UserId, Assert.Single(audit.ResourceIds));
        }
    }
}
