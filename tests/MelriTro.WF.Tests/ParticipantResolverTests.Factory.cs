/*
 * Drives workflow participant resolvers through PerformerResolutionManagerFactoryImpl and checks
 * the performers they store or the query parameters they send. Resolve builds a factory around the
 * shared Users() directory, keeps each WFPerformerModel passed to the performer service's Store,
 * and runs the named resolver on a process built from the performer definition. SentFor runs a
 * query resolver's DoQuery over a document whose stored Dept is Finance and returns the parameters
 * handed to the connection manager. One user-profile test posts a recipient through
 * HttpContext.Current and clears it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.WF.Tests
{
    /// <summary>
    /// Participant resolvers as the resolver factory makes them: the user-profile and random-from-role
    /// participants, and the query participants' argument overrides read from the chosen document.
    /// </summary>
    public partial class ParticipantResolverTests
    {
        /// <summary>A document's model and its stored row: the model's Department is the row's Dept.</summary>
        private class Doc { [MelriTro.DAL.FileProperty(InternalName = "Dept")] public string Department { get; set; } }
        private class DocRow { public string Dept { get; set; } }

        /// <summary>
        /// Context is shared by every resolver built here, and its TeamspaceId is passed in Resolve
        /// as the teamspace the process runs in.
        /// </summary>
        private static readonly FinxContext Context = new FinxContext { TenantId = Tenant, TeamspaceId = Guid.NewGuid(), LoggedInUserId = Alice };

        /// <summary>Resolves one participant of the given type through the factory; returns the performers it stored.</summary>
        private static List<WFPerformerModel> Resolve(string type, IGroupService groups, WFPerformerDefModel performerDef, string currentUser = "CORP\\alice")
        {
            var stored = new List<WFPerformerModel>();
            // Only Store calls are kept; every other call to the performer service answers null.
            var performers = Fake<IPerformerService>.Of((m, a) => { if (m == "Store") stored.Add((WFPerformerModel)a[0]); return null; });
            // The factory gets the shared Users() directory and the given group service, with null
            // for its remaining collaborators.
            var factory = new PerformerResolutionManagerFactoryImpl(Users(), groups, performers, null, Context, NullLogger<PerformerResolutionManagerFactoryImpl>.Instance, null, null, null, null, null, null, null);
            // The process takes its WFProcDefModel from the performer definition, so both carry
            // the same process definition id.
            var process = new WFProcessModel { ID = Guid.NewGuid(), TenantId = Tenant, WFProcDefModel = performerDef.WfProcDef, DefName = "Review" };
            // currentUser goes into the process context; its default, CORP\\alice, is a login that
            // Users() knows.
            factory.GetPerformerResolutionManager(type, "", NullLoggerFactory.Instance, null, null)
                   .Process(new PerformerResolutionManagerProcessContext(process, performerDef, Context.TeamspaceId.Value, currentUser, new Hashtable(), null, null, false, null, Tenant));
            return stored;
        }

        private static WFPerformerDefModel Reviewer()
        {
            var procDef = new WFProcDefModel { ID = Guid.NewGuid() };
            // The definition is of type PersonFromRole on the Reviewers role, the group the
            // random-from-role test resolves.
            return new WFPerformerDefModel { ID = Guid.NewGuid(), Name = "Reviewer", Type = WFPerformerType.PersonFromRole, RoleID = "Reviewers", WfProcDef = procDef };
        }

        [Fact]
        public void AUserProfileParticipantStoresTheRecipientPostedForIt()
        {
            var reviewer = Reviewer();
            // Posted fields are keyed by the performer definition id and its process definition id
            // joined with an underscore.
            string key = reviewer.ID + "_" + reviewer.WfProcDef.ID;
            // The third argument is the request's query string, carrying Performer_ with the key
            // and the value Reviewer.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", "Performer_" + key + "=Reviewer"), new HttpResponse(new StringWriter()));
            var form = HttpContext.Current.Request.Form;
            // Request.Form is read-only, so its NameObjectCollectionBase.IsReadOnly flag is
            // cleared by reflection to let the test add posted fields.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, false);
            // The recipient id 1 is repeated in the next field's name, RecipientLoginName_1_
            // followed by the same key.
            form.Add("RecipientId_" + key, "1");
            form.Add("RecipientLoginName_1_" + key, "CORP\\bob");
            try
            {
                // The single stored performer must be the posted bob, not the current user alice.
                Assert.Equal("CORP\\bob", Assert.Single(Resolve("GetFromUserProfile", null, reviewer)).Name);
            }
            finally
            {
                // HttpContext.Current is cleared in finally, so the posted form does not carry
                // into other tests even when the assertion fails.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AUserProfileParticipantWithNoRecipientPostedIsTheCurrentUser()
        {
            // With no recipient posted, the performer comes from currentUser; its email exists
            // only in the Users() directory, so it must be looked up there.
            var performer = Assert.Single(Resolve("GetFromUserProfile", null, Reviewer()));

            Assert.Equal("CORP\\alice", performer.Name);
            Assert.Equal("alice@corp.example", performer.Email);
        }

        [Fact]
        public void AUserProfileParticipantWhoseCurrentUserIsUnknownIsResolvedFromItsDefinition()
        {
            var procDef = new WFProcDefModel { ID = Guid.NewGuid() };
            // A Person definition names its user directly by login, here bob.
            var approver = new WFPerformerDefModel { ID = Guid.NewGuid(), Name = "Approver", Type = WFPerformerType.Person, UserID = "CORP\\bob", WfProcDef = procDef };

            // CORP\\scheduler is not in Users(), so the stored performer is the definition's own
            // UserID, bob.
            Assert.Equal("CORP\\bob", Assert.Single(Resolve("GetFromUserProfile", null, approver, "CORP\\scheduler")).Name);
        }

        [Fact]
        public void ARandomFromRoleParticipantIsAMemberOfTheRole()
        {
            Guid reviewers = Guid.NewGuid();
            // GetByName answers with the Reviewers group, and GetUsersInGroup answers with bob
            // only when asked for that group's id; any other call gets null.
            var groups = Fake<IGroupService>.Of((m, a) =>
                m == "GetByName" ? Task.FromResult(new ServiceResponse<GetGroupModel> { Result = new GetGroupModel { GroupId = reviewers, Name = "Reviewers" } })
                : m == "GetUsersInGroup" && (Guid)a[0] == reviewers ? Task.FromResult(new ServiceResponse<List<UserModel>> { Result = new List<UserModel> { new UserModel { UserId = Bob, UserName = "CORP\\bob", DisplayName = "Bob", Email = "bob@corp.example" } } })
                : (object)null);

            // Bob is the role's sole member, so the random choice has only one possible outcome.
            var performer = Assert.Single(Resolve("RandomFromRole", groups, Reviewer()));

            Assert.Equal("CORP\\bob", performer.Name);
            Assert.Equal("bob@corp.example", performer.Email);
        }

        /// <summary>Runs a query participant whose argument names the chosen document's Department; returns the parameters sent.</summary>
        private static QueryParameterModel[] SentFor(Func<IFilePropertiesService, IDatabaseConnectionManager, PerformerResolutionManagerQueryCommon> make)
        {
            // sent holds the parameters of the first query in the array passed as the connection
            // manager's second argument.
            QueryParameterModel[] sent = null;
            // The result table has a login column and no rows; the assertions look only at the
            // parameters sent.
            var rows = new DataTable();
            rows.Columns.Add("login");
            var connections = Fake<IDatabaseConnectionManager>.Of((m, a) =>
            {
                sent = ((DatabaseQueryModel[])a[1])[0].QueryParameters;
                return Task.FromResult<object>(rows);
            });
            Guid library = Guid.NewGuid(), document = Guid.NewGuid();
            // Every file properties call answers with a FileProperties whose model type is Doc and
            // whose row, of type DocRow, has Dept set to Finance.
            var files = Fake<IFilePropertiesService>.Of((m, a) => Task.FromResult(new FileProperties(Context, library, LibraryType.FormSolution, document, new DocRow { Dept = "Finance" }, null, typeof(Doc), typeof(DocRow))));

            // The argument [Department] names the model property, and the library and document ids
            // match those in the file properties, so the value sent should be the row's Dept.
            make(files, connections).DoQuery(Guid.Empty, "CORP\\alice", Guid.Empty, "select login from staff where dept = ?", "[Department]", null,
                ProcessDataItemType.FormSolution, library, document, Tenant);
            return sent;
        }

        [Fact]
        public void AnOdbcQueryParticipantSendsTheDocumentsFieldValue()
        {
            var sent = SentFor((files, connections) => new PerformerResolutionManagerODBCQueryImpl("connectionname=Staff", Users(), null, NullLoggerFactory.Instance, null, null, Context, files, null, connections));

            Assert.Equal("Finance", Assert.Single(sent).ParameterValue);
        }

        [Fact]
        public void AnAdoNetQueryParticipantSendsTheDocumentsFieldValue()
        {
            // Same as the ODBC case, through the ADO.NET resolver, whose constructor takes the
            // same arguments.
            var sent = SentFor((files, connections) => new PerformerResolutionManagerAdoNetQueryImpl("connectionname=Staff", Users(), null, NullLoggerFactory.Instance, null, null, Context, files, null, connections));

            Assert.Equal("Finance", Assert.Single(sent).ParameterValue);
        }
    }
}
