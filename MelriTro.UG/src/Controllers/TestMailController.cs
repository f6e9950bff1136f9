/*
 * Exposes two GET endpoints under api/v2/ug, both requiring an authenticated caller through the
 * class-level Authorize attribute. They read incoming and outgoing email settings from
 * IEmailSettingStore for one fixed GUID and return them through the base GetResponse.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v2/ug")]
    [Authorize]
    public class TestMailController : FinxApiController
    {
        #region Private Variables
        private readonly IEmailSettingStore emailStore;
        private readonly IApplicationDefaultsService applicationDefaultService = null;
        private readonly FinxContext finxContext;
        #endregion

        #region Constructor
        public TestMailController(IApplicationDefaultsService applicationDefaultService, FinxContext finxContext, IEmailSettingStore emailStore) : base(finxContext)
        {
            this.applicationDefaultService = applicationDefaultService;
            this.finxContext = finxContext;
            this.emailStore = emailStore;
        }
        #endregion

        #region HTTPGet
        [HttpGet]
        [Route("keys/incomingmail")]
        public async Task<IHttpActionResult> GetKeysTest1()
        {
            // The GUID is built from a constant string, so this action always reads settings for
            // the same key whoever calls it; GetKeysTest2 uses the same value.
            var result = await emailStore.GetIncomingEmailSettings(new Guid("C0E5DF4F-D5F4-4534-98EA-36AE2C1A9EF9"));
            return GetResponse(result);
        }

        [HttpGet]
        [Route("keys/outgoing")]
        public async Task<IHttpActionResult> GetKeysTest2()
        {
            // Mirrors GetKeysTest1 but reads the outgoing settings for the same fixed GUID.
            var result =  await emailStore.GetOutgoingEmailSettings(new Guid("C0E5DF4F-D5F4-4534-98EA-36AE2C1A9EF9"));
            return GetResponse(result);
        }
        #endregion
    }
}
