using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Results;
using Microsoft.AspNet.OData.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.OData.Edm;
using Newtonsoft.Json.Linq;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.FR.Controllers;
using MelriTro.FR.Services;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using Xunit;

namespace MelriTro.FR.Tests
{
    /// <summary>
    /// Runs without the FinX database: the OData model, the mappings and what the reference data
    /// service answers before it queries anything.
    /// </summary>
    public class FRTests
    {
        [Fact]
        public void ODataModelHasLibrarySetAndItsFunctions()
        {
            var builder = new ODataConventionModelBuilder();
            FRServiceRegistration.RegisterOdata(builder);
            var model = builder.GetEdmModel();

            Assert.NotNull(model.EntityContainer.FindEntitySet("LibraryOdata"));
            var dataItems = model.SchemaElements.OfType<IEdmFunction>().Single(f => f.Name == "getsolutiondataitems");
            Assert.Equal(new[] { "bindingParameter", "libraryId", "solutionid" }, dataItems.Parameters.Select(p => p.Name));
        }

        [Fact]
        public void TemplatesAndLibrariesMapToTheirApiModels()
        {
            var template = FRMap.mapper.Map<AppTemplate, UpdateAppTemplate>(new AppTemplate { Subject = "Hello", Value = "Body" });
            var library = FRMap.mapper.Map<FrLibrary, LibraryWithPropertyDetails>(new FrLibrary { Name = "Rates", Type = 12, State = 0, WorkflowType = 0, PropPromotionMetadata = "[]" });

            Assert.Equal("Hello", template.Subject);
            Assert.Equal(LibraryType.ReferenceData, library.Type);
            Assert.Equal("[]", library.PropPromotionMetadata);
        }

        [Fact]
        public async Task ReferenceDataDeleteWithoutIdsIsRefused()
        {
            var service = new DataStoreService(null, null, new FinxContext(), NullLogger<DataStoreService>.Instance, null, null, null, null, null, null, null, null, null, null);

            var response = await service.DeleteSolutionById();

            Assert.Equal(ResponseStatus.BadRequest, response.ResponseStatus);
            Assert.Equal("ITEMID_COLLECTION_EMPTY", response.Errors.Single().ErrorCode);
        }

        [Fact]
        public void FieldNamesOfAnEmptyArrayAreNoneAndTheCallEnds()
        {
            var names = Task.Run(() => DataStoreService.GetFieldNames("{\"Rate\":1.5,\"Rows\":[]}"));

            Assert.True(names.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "Rate" }, names.Result);
        }

        [Fact]
        public void ExcelColumnListRunsFromAToXfd()
        {
            var service = new DataStoreService(null, null, new FinxContext(), NullLogger<DataStoreService>.Instance, null, null, null, null, null, null, null, null, null, null);

            var columns = service.GetColumnList().Result.ToList();

            Assert.Equal(new[] { "A", "Z", "AA", "XFD" }, new[] { columns[0], columns[25], columns[26], columns.Last() });
        }

        [Fact]
        public void AdminDownloadNamingATeamspaceTheUserCannotOpenIsForbidden()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/svr/api/v1/fr/downloadfile/x/y/admin", ""), new HttpResponse(new StringWriter()));
            Guid own = Guid.NewGuid(), other = Guid.NewGuid();
            var context = new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = own, LoggedInUserId = Guid.NewGuid() };
            var controller = new NewDataItemController(null, context, new TeamspaceAccess(own)) { User = new GenericPrincipal(new GenericIdentity("CORP\\bob"), null) };

            var result = controller.GetDataFileByFileGuidForAdmin(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), new JObject { ["teamspaceId"] = other.ToString() });

            Assert.Equal(HttpStatusCode.Forbidden, Assert.IsType<StatusCodeResult>(result).StatusCode);
            Assert.Equal(own, context.TeamspaceId);
        }

        /// <summary>
        /// Answers a permission check as held only on the one teamspace it is given.
        /// </summary>
        private class TeamspaceAccess : IAuthorizationService
        {
            private readonly Guid teamspaceId;

            public TeamspaceAccess(Guid teamspaceId) { this.teamspaceId = teamspaceId; }

            public bool CheckPermission(string Username, Guid TenantId, Guid TeamspaceId, Guid UserId, int AuthorizationToCheck) { return TeamspaceId == teamspaceId; }

            public bool UpdateDataItemPermission(List<Guid> userlist, Guid dataitemId, long mask, int permissionUpdate) { throw new NotSupportedException(); }

            public Task<ServiceResponse<bool>> UpdateDataItemPermission(Guid dataitemId, long mask, int permissionUpdate, List<Guid> UserId = null, bool ExecuteSaveChanges = true, string originatorName = null) { throw new NotSupportedException(); }

            public Task<List<long>> GetPermissionMasksOfDataItemByUser(Guid TenantId, Guid TeamspaceId, Guid UserId, Guid libraryid, Guid DataItemId) { throw new NotSupportedException(); }

            public string GetServiceToken(Guid ServiceId, string Username, string MachineName, string ServiceName, string ExpiryTicks, Identifiers identifiers) { throw new NotSupportedException(); }
        }
    }
}
