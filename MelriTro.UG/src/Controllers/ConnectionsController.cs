/*
 * Routes connection-database requests under api/v1/ug to IConnectionsService. These requests add,
 * update, delete and test a connection, and list a connection's tables and a table's columns. No
 * action does work of its own: each passes its body or route values to the matching service method
 * and turns the result into an HTTP response through the base GetResponse. Changes and tests need
 * the Connection_Create right, while the two listing calls need only Connection_View. The delete
 * actions take plain name arrays and carry no ValidateModel.
 */
namespace MelriTro.UG.Controllers
{
    using System;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Microsoft.Extensions.Logging;
    using MelriTro.DAL;
    using MelriTro.Logging;
    using MelriTro.Shared;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Enums;
    using MelriTro.SharedInfra.IServices;
    using MelriTro.SharedInfra.Validators;

    [RoutePrefix("api/v1/ug")]
    [ValidateAccountAndUser]
    public class ConnectionsController : FinxApiController
    {
        private readonly IConnectionsService _conService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<ConnectionsController> logger = null;

        public ConnectionsController(IConnectionsService conService, FinxContext finxContext, ILogger<ConnectionsController> logger) : base(finxContext)
        {
            // The context is kept here and also handed to the FinxApiController base.
            _conService = conService;

            this.finxContext = finxContext;
            this.logger = logger;
        }

        [ValidateModel]
        [ValidateAccountAndUser]
        [Auth.FinxAuthorization(Auth.EnumAuthorization.Connection_Create)]
        [HttpPost]
        [Route("ConnectionDatabase")]
        public async Task<IHttpActionResult> AddDatabase([FromBody] SharedInfra.DatabaseModel data)
        {
            var serviceResponse = await _conService.AddDatabase(data);
            return GetResponse(serviceResponse);
        }

        [ValidateModel]
        [ValidateAccountAndUser]
        [Auth.FinxAuthorization(Auth.EnumAuthorization.Connection_Create)]
        [HttpPost]
        [Route("ConnectionDatabase/Update")]
        public async Task<IHttpActionResult> UpdateDatabase([FromBody] SharedInfra.DatabaseModel data)
        {
            var serviceResponse = await _conService.UpdateDatabase(data);
            return GetResponse(serviceResponse);
        }

        [ValidateAccountAndUser]
        [Auth.FinxAuthorization(Auth.EnumAuthorization.Connection_Create)]
        [HttpPost]
        [Route("ConnectionDatabase/Delete")]
        public async Task<IHttpActionResult> DeleteDatabases([FromBody] string[] conNames)
        {
            var serviceResponse = await _conService.DeleteDatabases(conNames);
            return GetResponse(serviceResponse);
        }

        [ValidateAccountAndUser]
        [Auth.FinxAuthorization(Auth.EnumAuthorization.Connection_Create)]
        [HttpPost]
        [Route("ConnectionDatabaseTeamspace/Delete")]
        public async Task<IHttpActionResult> DeleteDatabasesAtTeamspace([FromBody] string[] conNames)
        {
            var serviceResponse = await _conService.DeleteDatabasesAtTeamspace(conNames);
            return GetResponse(serviceResponse);
        }

        [ValidateModel]
        [ValidateAccountAndUser]
        [Auth.FinxAuthorization(Auth.EnumAuthorization.Connection_Create)]
        [HttpPost]
        [Route("ConnectionDatabase/TestConnection")]
        public IHttpActionResult TestConnection([FromBody] SharedInfra.DatabaseModel data)
        {
            var response = _conService.TestConnection(data);
            return GetResponse(response);
        }

        [ValidateAccountAndUser]
        [Auth.FinxAuthorization(Auth.EnumAuthorization.Connection_View)]
        [HttpGet]
        [Route("GetDatabaseTableList/{ConnectionName}")]
        public async Task<IHttpActionResult> GetDatabaseTableList([FromUri] string ConnectionName)
        {
            var result = await _conService.GetDatabaseTableList(ConnectionName);
            return GetResponse(result);
        }

        [ValidateAccountAndUser]
        [Auth.FinxAuthorization(Auth.EnumAuthorization.Connection_View)]
        [HttpGet]
        [Route("GetColumnList/{ConnectionName}/{Table}")]
        public async Task<IHttpActionResult> GetColumnList([FromUri] string ConnectionName, [FromUri] string Table)
        {
            // Both the connection and the table name come from route segments and reach the
            // service as given.
            var result = await _conService.GetColumnList(ConnectionName, Table);
            return GetResponse(result);
        }
    }
}
