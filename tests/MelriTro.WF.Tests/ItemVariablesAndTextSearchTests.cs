/*
 * Unit tests of two WF pieces run without a server: VariablesFRImpl resolving $CurrentUser
 * variables through an IUserService, and WFSearch matching text case-insensitively. Fake<T> builds
 * an interface object from a delegate with RealProxy, so only the calls the delegate answers
 * return values.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.WF.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.WF.Tests
{
    /// <summary>The workflow's variables and the form packager's text search.</summary>
    public class ItemVariablesAndTextSearchTests
    {
        /// <summary>Any interface, answered by method name (null when not answered).</summary>
        private class Fake<T> : RealProxy
        {
            private readonly Func<string, object[], object> answer;
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
            /// <summary>
            /// GetTransparentProxy yields an object castable to T whose every call is routed to
            /// Invoke.
            /// </summary>
            public static T Of(Func<string, object[], object> answer) => (T)new Fake<T>(answer).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // The delegate's value is the return value, with no out arguments; unanswered
                // calls return null.
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ItemVariablesResolveTheCurrentUser()
        {
            Guid user = Guid.NewGuid();
            // Only GetById for this user gets a completed task. Any other awaited call returns a
            // null Task and throws when awaited.
            var users = Fake<IUserService>.Of((m, a) => m == "GetById" && (Guid)a[0] == user
                ? Task.FromResult(new ServiceResponse<UserModel> { Result = new UserModel { UserName = "CORP\\alice", FirstName = "Alice", LastName = "Smith" } }) : null);
            // LoggedInUserId links the context to the faked user, which is how $CurrentUser is
            // resolved.
            var variables = new VariablesFRImpl(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), null, null, LibraryType.DataFile,
                new FinxContext { LoggedInUserId = user }, users, NullLogger<VariablesFRImpl>.Instance);

            // Name is first and last name joined by a space: Alice and Smith give "Alice Smith".
            Assert.Equal("Alice Smith", variables.getVariable("$CurrentUser.Name"));
            // getVariables returns an array, here holding only the login name.
            Assert.Equal(new object[] { "CORP\\alice" }, variables.getVariables("$CurrentUser.LoginName"));
        }

        [Fact]
        public void CaseInsensitiveSearchFindsTheTextInAnotherCase()
        {
            // Searching "ab" in "xAB" from 0 over 3 characters with case ignored finds it at index
            // 1.
            Assert.Equal(1, new WFSearch("ab").Match(new StringBuilder("xAB"), 0, 3, true));
        }
    }
}
