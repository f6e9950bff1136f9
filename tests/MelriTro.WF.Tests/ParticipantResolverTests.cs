/*
 * Supplies Fake<T>, a proxy-based implementation of any interface whose calls are answered by a
 * lambda, and Users(), a two-user directory built on it, then tests an ODBC query participant and
 * a site-group participant. Every call reaching the transparent proxy passes its method name and
 * arguments to the lambda, whose return value becomes the call's result. Users() answers GetById,
 * Get and GetByName from alice and bob. The tests check the query sent with the current user's
 * login put in, and the markup written for a Person participant, including HTML encoding of its
 * name and description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using User = MelriTro.DAL.User;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.WF.Tests
{
    /// <summary>
    /// Workflow participant resolvers, on their services' stand-ins: an ODBC query participant whose
    /// query names the current user, and a site-group participant of type Person.
    /// </summary>
    public partial class ParticipantResolverTests
    {
        /// <summary>Any interface, answered by method name (null when not answered).</summary>
        private class Fake<T> : RealProxy
        {
            /// <summary>
            /// answer gets the called method's name and its arguments; property getters arrive
            /// under their accessor names, such as get_OwnTransaction.
            /// </summary>
            private readonly Func<string, object[], object> answer;
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
            /// <summary>
            /// Without an answer every call returns null, so a method returning Task gets a null
            /// task.
            /// </summary>
            public static T Of(Func<string, object[], object> answer = null) => (T)new Fake<T>(answer ?? ((m, a) => null)).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // The answer becomes the call's return value, with no out arguments and no
                // exception.
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Tenant, Alice and Bob are created once for the class and shared by both of its partial
        /// files.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Alice = Guid.NewGuid(), Bob = Guid.NewGuid();

        /// <summary>The tenant's users, as UserService answers them: GetById, GetByName, and Get with its condition on the users.</summary>
        private static IUserService Users() => Fake<IUserService>.Of((m, a) =>
        {
            // The user array is rebuilt on every call, so a change a caller makes to one result
            // cannot reach the next call.
            var users = new[] { new User { UserId = Alice, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example" },
                                new User { UserId = Bob, UserName = "CORP\\bob", DisplayName = "Bob", Email = "bob@corp.example" } };
            Func<User, UserModel> model = u => new UserModel { UserId = u.UserId, UserName = u.UserName, DisplayName = u.DisplayName, Email = u.Email };
            // GetById matches a[0] as the user id; an unknown id gives a null Result rather than
            // an error.
            if (m == "GetById")
                return Task.FromResult(new ServiceResponse<UserModel> { Result = users.Where(u => u.UserId == (Guid)a[0]).Select(model).FirstOrDefault() });
            // Get's condition comes as its second argument, an expression over User that is
            // compiled and run on the array; matches come back as a list of UserModel typed as
            // dynamic.
            if (m == "Get")
                return Task.FromResult(new ServiceResponse<List<dynamic>> { Result = users.Where(((Expression<Func<User, bool>>)a[1]).Compile()).Select(model).Cast<dynamic>().ToList() });
            // GetByName compares the whole login, domain included and case-sensitive, so
            // CORP\\scheduler matches no one.
            if (m == "GetByName")
                return Task.FromResult(new ServiceResponse<UserModel> { Result = users.Where(u => u.UserName == (string)a[0]).Select(model).FirstOrDefault() });
            // Any other method answers null.
            return null;
        });

        [Fact]
        public void AnOdbcQueryParticipantsQueryGetsTheCurrentUsersLoginName()
        {
            var context = new FinxContext { TenantId = Tenant, TeamspaceId = Guid.NewGuid(), LoggedInUserId = Alice };
            string sent = null;
            var managers = new DataTable();
            managers.Columns.Add("manager");
            managers.Rows.Add("CORP\\bob");
            // The connection manager keeps the first query's text and answers with the managers
            // table whatever the query says.
            var connections = Fake<IDatabaseConnectionManager>.Of((m, a) =>
            {
                sent = ((DatabaseQueryModel[])a[1])[0].QueryString;
                return Task.FromResult<object>(managers);
            });
            // The document has no file properties here, and the query names no document field.
            var files = Fake<IFilePropertiesService>.Of((m, a) => Task.FromResult<FileProperties>(null));
            var odbc = new PerformerResolutionManagerODBCQueryImpl("connectionname=Staff", Users(), null, NullLoggerFactory.Instance, null, null, context, files, null, connections);

            // [$CurrentUser.LoginName] sits inside the quoted literal, and DoQuery gets
            // CORP\\alice as the current user.
            var found = odbc.DoQuery(Guid.Empty, "CORP\\alice", Guid.Empty, "select manager from staff where login = '[$CurrentUser.LoginName]'", null, null,
                ProcessDataItemType.FormSolution, Guid.NewGuid(), Guid.NewGuid(), Tenant);

            // The token is replaced by the login as given, backslash unchanged, with the quotes
            // kept from the template.
            Assert.Equal("select manager from staff where login = 'CORP\\alice'", sent);
            // The table's single manager value, CORP\\bob, comes back as the single resolved user.
            Assert.Equal("CORP\\bob", Assert.Single(found).UserName);
        }

        [Fact]
        public void ASiteGroupParticipantOfTypePersonOffersTheUserItNames()
        {
            var procDef = new WFProcDefModel { ID = Guid.NewGuid() };
            var approver = new WFPerformerDefModel { ID = Guid.NewGuid(), Name = "Approver", Type = WFPerformerType.Person, UserID = "CORP\\bob", WfProcDef = procDef };
            // display=true is the resolver's configuration string, and Users() is the directory
            // bob is read from.
            var siteGroup = new PerformerResolutionManagerSiteGroupImpl("display=true", Users(), null, null, NullLoggerFactory.Instance, null);

            string markup = siteGroup.GetMarkup(new PerformerResolutionManagerGetMarkupContext(approver, procDef, new Hashtable(), new Hashtable(), "CORP\\alice",
                Guid.NewGuid(), Tenant, null, null, Guid.Empty, Guid.Empty, Guid.Empty, null, new Hashtable()));

            // The markup is script statements that build HTML; bob's DisplayName, found from his
            // login, is written in as a quoted string.
            Assert.Contains("user.name = \"Bob\";", markup);
        }

        [Fact]
        public void ASiteGroupParticipantsNameAndDescriptionAreShownAsText()
        {
            var procDef = new WFProcDefModel { ID = Guid.NewGuid() };
            // The name holds double quotes and the description an ampersand, the characters that
            // must be encoded to show as HTML text.
            var approver = new WFPerformerDefModel { ID = Guid.NewGuid(), Name = "Approver \"A\"", Description = "Checks R&D costs", Type = WFPerformerType.Person, UserID = "CORP\\bob", WfProcDef = procDef };
            var siteGroup = new PerformerResolutionManagerSiteGroupImpl("display=true", Users(), null, null, NullLoggerFactory.Instance, null);

            string markup = siteGroup.GetMarkup(new PerformerResolutionManagerGetMarkupContext(approver, procDef, new Hashtable(), new Hashtable(), "CORP\\alice",
                Guid.NewGuid(), Tenant, null, null, Guid.Empty, Guid.Empty, Guid.Empty, null, new Hashtable()));

            // Both come out HTML-encoded, as &quot; and &amp;, inside the script's string
            // literals, so they show as text rather than as markup.
            Assert.Contains("html += \"Approver &quot;A&quot;\";", markup);
            Assert.Contains("html += \"Checks R&amp;D costs\";", markup);
        }
    }
}
