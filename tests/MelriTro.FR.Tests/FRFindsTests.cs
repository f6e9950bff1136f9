using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
    public class FRFindsTests
    {
        [Fact]
        public async Task ANewVersionOfAReleasedFormSolutionLinksItsNewScriptToTheNewPackage()
        {
            Guid tenant = Guid.NewGuid(), teamspace = Guid.NewGuid();
            var script = new FR_FileInfo_ScriptFiles { ScriptId = Guid.NewGuid(), TenantId = tenant, TeamspaceId = teamspace, IsLatest = true, Version = 1, FileName = "Vendors" };
            var stored = new FR_FileInfo_ComposerPkg { ComposerPkgID = Guid.NewGuid(), IsLatest = true, Status = 1, Version = 1, FileName = "Vendors", WorkflowType = (short)LibraryType.FormSolution,
                ExcelSolutionId = script.ScriptId, LibraryId = Guid.NewGuid() };
            FR_FileInfo_ComposerPkg addedPackage = null;
            var packages = Fake<IComposerPackageRepository>.Of((m, a) =>
                m == "GetSingle" ? Task.FromResult(stored) : m == "Add" ? addedPackage = (FR_FileInfo_ComposerPkg)a[0] : m == "SaveChangesAsync" ? Task.FromResult(1) : (object)null);
            var addedScripts = new List<FR_FileInfo_ScriptFiles>();
            var scripts = Fake<IFileInfoScriptRepository>.Of((m, a) =>
            {
                if (m == "Add") addedScripts.Add((FR_FileInfo_ScriptFiles)a[0]);
                return m == "Get" ? new AsyncRows<FR_FileInfo_ScriptFiles>(new[] { script }, a[0]) : m == "SaveChangesAsync" ? Task.FromResult(1) : a.FirstOrDefault();
            });
            var service = new SolutionService(scripts, new FinxContext(), NullLogger<SolutionService>.Instance, null, null, null, null, null, null, null, null, null, packages, null, null, null, null);

            await service.UpdateSolutionFileAsync(new SolutionFile { FileContent = "<form/>", WorkflowType = LibraryType.FormSolution, TenantId = tenant, TeamspaceID = teamspace,
                ComposerPkgID = stored.ComposerPkgID }, stored.ComposerPkgID);

            Assert.Equal(addedPackage.ComposerPkgID, addedScripts.Single().ComposerPkgID);
        }

        /// <summary>Rows that Entity Framework's async reads take, filtered by the repository's condition.</summary>
        private class AsyncRows<T> : IQueryable<T>, IDbAsyncQueryProvider
        {
            private readonly IQueryable<T> rows;
            public AsyncRows(IQueryable<T> rows) { this.rows = rows; }
            public AsyncRows(IEnumerable<T> rows, object condition) : this(rows.AsQueryable().Where((Expression<Func<T, bool>>)condition)) { }
            public Type ElementType => rows.ElementType;
            public Expression Expression => rows.Expression;
            public IQueryProvider Provider => this;
            public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => rows.GetEnumerator();
            public IQueryable CreateQuery(Expression expression) => throw new NotSupportedException();
            public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new AsyncRows<TElement>(rows.Provider.CreateQuery<TElement>(expression));
            public object Execute(Expression expression) => rows.Provider.Execute(expression);
            public TResult Execute<TResult>(Expression expression) => rows.Provider.Execute<TResult>(expression);
            public Task<object> ExecuteAsync(Expression expression, System.Threading.CancellationToken cancellationToken) => Task.FromResult(Execute(expression));
            public Task<TResult> ExecuteAsync<TResult>(Expression expression, System.Threading.CancellationToken cancellationToken) => Task.FromResult(Execute<TResult>(expression));
        }

        /// <summary>Any interface, answered by method name (null when not answered).</summary>
        private class Fake<T> : RealProxy
        {
            private readonly Func<string, object[], object> answer;
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
            public static T Of(Func<string, object[], object> answer) => (T)new Fake<T>(answer).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
