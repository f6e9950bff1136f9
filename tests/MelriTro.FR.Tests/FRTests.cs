/*
 * Unit tests for the FR services, controllers, mappings and OData model, sharing three helpers
 * with the other FRTests files. Fake builds any repository interface from a lambda keyed by method
 * name. AsyncRows lets Entity Framework's async query operators run over in-memory rows filtered
 * by the condition a service passes to Get. TeamspaceAccess grants permission on one teamspace
 * only, which the admin download test uses to refuse a request.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Results;
using Microsoft.AspNet.OData.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.OData.Edm;
using Newtonsoft.Json.Linq;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.FR.Controllers;
using MelriTro.FR.Services;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.UG;
using Xunit;

namespace MelriTro.FR.Tests
{
    /// <summary>
    /// Runs without the FinX database: the OData model, the mappings, what the reference data
    /// service answers before it queries anything, and services on stand-ins of their repositories.
    /// </summary>
    public partial class FRTests
    {
        [Fact]
        public void ODataModelHasLibrarySetAndItsFunctions()
        {
            var builder = new ODataConventionModelBuilder();
            // RegisterOdata adds its sets and functions to the builder, and the EDM model is built
            // only after that.
            FRServiceRegistration.RegisterOdata(builder);
            var model = builder.GetEdmModel();

            Assert.NotNull(model.EntityContainer.FindEntitySet("LibraryOdata"));
            var dataItems = model.SchemaElements.OfType<IEdmFunction>().Single(f => f.Name == "getsolutiondataitems");
            // Assert.Equal compares the sequences in order, so the bound function must keep
            // bindingParameter first, then libraryId, then solutionid, with exactly these casings.
            Assert.Equal(new[] { "bindingParameter", "libraryId", "solutionid" }, dataItems.Parameters.Select(p => p.Name));
        }

        [Fact]
        public void TemplatesAndLibrariesMapToTheirApiModels()
        {
            var template = FRMap.mapper.Map<AppTemplate, UpdateAppTemplate>(new AppTemplate { Subject = "Hello", Value = "Body" });
            // The test expects Type 12 to come out as LibraryType.ReferenceData and
            // PropPromotionMetadata to pass through as the same string.
            var library = FRMap.mapper.Map<FrLibrary, LibraryWithPropertyDetails>(new FrLibrary { Name = "Rates", Type = 12, State = 0, WorkflowType = 0, PropPromotionMetadata = "[]" });

            Assert.Equal("Hello", template.Subject);
            Assert.Equal(LibraryType.ReferenceData, library.Type);
            Assert.Equal("[]", library.PropPromotionMetadata);
        }

        [Fact]
        public async Task ReferenceDataDeleteWithoutIdsIsRefused()
        {
            // Only the context and the logger are given, so the test passes only while the
            // empty-ID check comes before any null dependency is used.
            var service = new DataStoreService(null, null, new FinxContext(), NullLogger<DataStoreService>.Instance, null, null, null, null, null, null, null, null, null, null);

            var response = await service.DeleteSolutionById();

            Assert.Equal(ResponseStatus.BadRequest, response.ResponseStatus);
            Assert.Equal("ITEMID_COLLECTION_EMPTY", response.Errors.Single().ErrorCode);
        }

        [Fact]
        public void FieldNamesOfAnEmptyArrayAreNoneAndTheCallEnds()
        {
            // Runs on the thread pool, so a call that never returns fails the test after ten
            // seconds instead of hanging the run.
            var names = Task.Run(() => DataStoreService.GetFieldNames("{\"Rate\":1.5,\"Rows\":[]}"));

            Assert.True(names.Wait(TimeSpan.FromSeconds(10)));
            // The empty array under Rows contributes no name, so only Rate is expected.
            Assert.Equal(new[] { "Rate" }, names.Result);
        }

        [Fact]
        public void ExcelColumnListRunsFromAToXfd()
        {
            var service = new DataStoreService(null, null, new FinxContext(), NullLogger<DataStoreService>.Instance, null, null, null, null, null, null, null, null, null, null);

            // .Result blocks on the returned task before the columns are listed.
            var columns = service.GetColumnList().Result.ToList();

            // Index 25 is Z and index 26 is AA, so the single letters end before the two-letter
            // columns begin, and the last entry is XFD.
            Assert.Equal(new[] { "A", "Z", "AA", "XFD" }, new[] { columns[0], columns[25], columns[26], columns.Last() });
        }

        [Fact]
        public void AdminDownloadNamingATeamspaceTheUserCannotOpenIsForbidden()
        {
            // Gives the controller a current HttpContext whose request URL is the admin download
            // route.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/svr/api/v1/fr/downloadfile/x/y/admin", ""), new HttpResponse(new StringWriter()));
            Guid own = Guid.NewGuid(), other = Guid.NewGuid();
            var context = new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = own, LoggedInUserId = Guid.NewGuid() };
            // TeamspaceAccess grants permission only on own, which is also the context's
            // teamspace.
            var controller = new NewDataItemController(null, context, new TeamspaceAccess(own)) { User = new GenericPrincipal(new GenericIdentity("CORP\\bob"), null) };

            // The JObject names other as the teamspace, and TeamspaceAccess refuses that one.
            var result = controller.GetDataFileByFileGuidForAdmin(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), new JObject { ["teamspaceId"] = other.ToString() });

            Assert.Equal(HttpStatusCode.Forbidden, Assert.IsType<StatusCodeResult>(result).StatusCode);
            // The context still holds own after the refusal, so the requested teamspace was not
            // written into it.
            Assert.Equal(own, context.TeamspaceId);
        }

        [Fact]
        public async Task ANewVersionOfAReleasedSolutionIsSaved()
        {
            var stored = new FR_FileInfo_ComposerPkg { ComposerPkgID = Guid.NewGuid(), IsLatest = true, Status = 1, Version = 1, FileName = "Vendors", WorkflowType = (short)LibraryType.Solutions };
            var calls = new List<string>();
            var packages = Fake<IComposerPackageRepository>.Of((m, a) =>
            {
                calls.Add(m);
                // Every call is logged by name in order, and Add returns the package it was given.
                return m == "GetSingle" ? Task.FromResult(stored) : m == "Add" ? a[0] : m == "SaveChangesAsync" ? Task.FromResult(1) : (object)null;
            });
            // The script repository is null, so this test holds only while this path makes no call
            // on it.
            var service = new SolutionService(null, new FinxContext(), NullLogger<SolutionService>.Instance, null, null, null, null, null, null, null, null, null, packages, null, null, null, null);

            var response = await service.UpdateSolutionFileAsync(new SolutionFile { FileContent = "<solution/>", WorkflowType = LibraryType.Solutions }, stored.ComposerPkgID);

            Assert.Equal(ResponseStatus.INSERTED, response.ResponseStatus);
            // Exactly three calls in this order: read the stored package, add the new version,
            // then save once.
            Assert.Equal(new[] { "GetSingle", "Add", "SaveChangesAsync" }, calls);
            Assert.False(stored.IsLatest);
        }

        [Fact]
        public async Task AnExistingTemplateNameIsFound()
        {
            // Every call, whatever its name, answers a Task holding a template named Welcome for
            // language 1033.
            var templates = Fake<ITemplateRepository>.Of((m, a) => Task.FromResult(new AppTemplate { Name = "Welcome", LanguageId = 1033 }));
            var service = new TemplateService(templates, new FinxContext { TeamspaceId = Guid.NewGuid() }, NullLogger<TemplateService>.Instance, null);

            var response = await service.head("Welcome", 1033);

            Assert.Equal(ResponseStatus.Success, response.ResponseStatus);
            Assert.True(response.Result);
        }

        [Fact]
        public async Task AValidationsItemsPropertiesAreStoredAsItsNextVersion()
        {
            var context = new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid(), LoggedInUserId = Guid.NewGuid() };
            // Version 1 with IsLatest true makes this row the current version that the update has
            // to supersede.
            var item = new FR_FileInfo_DataFiles { TenantId = context.TenantId.Value, TeamspaceId = context.TeamspaceId.Value, StoreId = Guid.NewGuid(), DataFileID = Guid.NewGuid(), IsLatest = true, Version = 1, Description = "Acme" };
            var added = new List<FR_FileInfo_DataFiles>();
            var items = Fake<IFileInfoDataFileRepository>.Of((m, a) =>
            {
                if (m == "Add") added.Add((FR_FileInfo_DataFiles)a[0]);
                // Get filters the single item by the service's condition and SaveChangesAsync
                // reports one row. Any other call returns its first argument, or null when there
                // is none.
                return m == "Get" ? new AsyncRows<FR_FileInfo_DataFiles>(new[] { item }, a[0]) : m == "SaveChangesAsync" ? Task.FromResult(1) : a.FirstOrDefault();
            });
            // Every Get on the script repository returns no rows, whatever condition it is given.
            var scripts = Fake<IFileInfoScriptRepository>.Of((m, a) => new AsyncRows<FR_FileInfo_ScriptFiles>(new FR_FileInfo_ScriptFiles[0], a[0]));
            var service = new FilePropertiesService(NullLogger<FilePropertiesService>.Instance, items, scripts);

            // Properties are read through the item repository, one value is changed, and Update
            // writes them back as a new row.
            var properties = await service.GetFileProperties(context, item.StoreId, LibraryType.Validations, item.DataFileID);
            properties["Description"].Value = "Acme Corp";
            await service.Update(properties, context);

            // Exactly one row is added, with Version 2, one above the stored Version 1.
            Assert.Equal(new short[] { 2 }, added.Select(x => x.Version));
            Assert.Equal("Acme Corp", added.Single().Description);
            // The old row is kept, but it is no longer marked latest.
            Assert.False(item.IsLatest);
        }

        /// <summary>Rows that Entity Framework's async reads take, filtered by the repository's condition.</summary>
        private class AsyncRows<T> : IQueryable<T>, IDbAsyncQueryProvider
        {
            /// <summary>
            /// These are the rows after filtering, and every query and execution is delegated to
            /// their LINQ to Objects provider.
            /// </summary>
            private readonly IQueryable<T> rows;
            public AsyncRows(IQueryable<T> rows) { this.rows = rows; }
            /// <summary>
            /// The condition is the argument the repository's Get receives. It must be an
            /// Expression&lt;Func&lt;T, bool&gt;&gt;, or the cast throws InvalidCastException, and
            /// only the rows it matches are served.
            /// </summary>
            public AsyncRows(IEnumerable<T> rows, object condition) : this(rows.AsQueryable().Where((Expression<Func<T, bool>>)condition)) { }
            public Type ElementType => rows.ElementType;
            public Expression Expression => rows.Expression;
            /// <summary>
            /// Returning this keeps the query's provider an IDbAsyncQueryProvider, which Entity
            /// Framework's async extension methods check for before they run.
            /// </summary>
            public IQueryProvider Provider => this;
            public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => rows.GetEnumerator();
            public IQueryable CreateQuery(Expression expression) => throw new NotSupportedException();
            /// <summary>
            /// Operators chained on the query are built by the inner provider and then wrapped
            /// again, so the result still answers async calls. The non-generic overload above is
            /// not supported.
            /// </summary>
            public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new AsyncRows<TElement>(rows.Provider.CreateQuery<TElement>(expression));
            public object Execute(Expression expression) => rows.Provider.Execute(expression);
            public TResult Execute<TResult>(Expression expression) => rows.Provider.Execute<TResult>(expression);
            /// <summary>
            /// Async execution runs the query synchronously and returns an already completed task,
            /// and the cancellation token is not looked at.
            /// </summary>
            public Task<object> ExecuteAsync(Expression expression, System.Threading.CancellationToken cancellationToken) => Task.FromResult(Execute(expression));
            public Task<TResult> ExecuteAsync<TResult>(Expression expression, System.Threading.CancellationToken cancellationToken) => Task.FromResult(Execute<TResult>(expression));
        }

        /// <summary>Any interface, answered by method name (null when not answered).</summary>
        private class Fake<T> : RealProxy
        {
            private readonly Func<string, object[], object> answer;
            /// <summary>
            /// RealProxy is given typeof(T), so T has to be an interface or a MarshalByRefObject
            /// type for the transparent proxy to represent it.
            /// </summary>
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
            /// <summary>
            /// The transparent proxy sends every call made on T to Invoke.
            /// </summary>
            public static T Of(Func<string, object[], object> answer) => (T)new Fake<T>(answer).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Whatever the lambda returns becomes the call's return value, with no out
                // arguments, so a Task-returning method that gets no answer returns null itself
                // rather than a completed task.
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Answers a permission check as held only on the one teamspace it is given.
        /// </summary>
        private class TeamspaceAccess : IAuthorizationService
        {
            private readonly Guid teamspaceId;

            public TeamspaceAccess(Guid teamspaceId) { this.teamspaceId = teamspaceId; }

            /// <summary>
            /// Only the TeamspaceId argument is compared; the user name, tenant, user and the
            /// permission asked for are not looked at.
            /// </summary>
            public bool CheckPermission(string Username, Guid TenantId, Guid TeamspaceId, Guid UserId, int AuthorizationToCheck) { return TeamspaceId == teamspaceId; }

            /// <summary>
            /// This member and the ones below throw NotSupportedException, so a test fails at once
            /// if the code under test reaches them.
            /// </summary>
            public bool UpdateDataItemPermission(List<Guid> userlist, Guid dataitemId, long mask, int permissionUpdate) { throw new NotSupportedException(); }

            public Task<ServiceResponse<bool>> UpdateDataItemPermission(Guid dataitemId, long mask, int permissionUpdate, List<Guid> UserId = null, bool ExecuteSaveChanges = true, string originatorName = null) { throw new NotSupportedException(); }

            public Task<List<long>> GetPermissionMasksOfDataItemByUser(Guid TenantId, Guid TeamspaceId, Guid UserId, Guid libraryid, Guid DataItemId) { throw new NotSupportedException(); }

            public string GetServiceToken(Guid ServiceId, string Username, string MachineName, string ServiceName, string ExpiryTicks, Identifiers identifiers) { throw new NotSupportedException(); }
        }
    }
}
