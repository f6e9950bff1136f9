/*
 * Returns a tenant's default branding theme for a resource type and key category named in the
 * route. Both byte route values are widened to int and checked against EnumResource and
 * EnumKeyCategory before the service runs, so an unknown number ends in a FinxException rather
 * than a lookup. The tenant comes from the FinxContext, not from the route, and the base
 * GetResponse shapes the service's ServiceResponse into the HTTP result.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.DAL;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.UG.Controllers
{
    using global::MelriTro.Auth;
    using global::MelriTro.SharedInfra.Enums;

    [RoutePrefix("api/v1/ug")]
    [ValidateAccountAndUser]
    public class CompanyBrandingController : FinxApiController
    {
        private readonly ICompanyBrandingService companyBrandingService;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<ConnectionsController> logger = null;
        public CompanyBrandingController(ICompanyBrandingService companyBrandingService, FinxContext finxContext, ILogger<ConnectionsController> logger) : base(finxContext)
        {
            this.finxContext = finxContext;
            this.logger = logger;
            this.companyBrandingService = companyBrandingService;
        }

        [ValidateAccountAndUser]
        [Authorize]
        [HttpGet]
        [Route("tenant/defaults/rt/{resourcetype}/{Category}/Authorize/Key/{Key}")]
        public async Task<IHttpActionResult> Get(byte resourcetype, byte Category, string Key)
        {
            // Widening to int lets Enum.IsDefined test the number against the enum's members: a
            // resourcetype of 7 passes only if some EnumResource member has the value 7.
            int resource = resourcetype;
            int categorytype = Category;
            if (!Enum.IsDefined(typeof(EnumResource), resource))
            {
                throw new FinxException("INVALID_RESOURCE_TYPE", "Resource Type is invalid");
            }

            if (!Enum.IsDefined(typeof(EnumKeyCategory), categorytype))
            {
                throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type is invalid");
            }

            // TenantId is nullable and read with .Value, so the context must carry a tenant; with
            // none, Value throws InvalidOperationException.
            ServiceResponse<GetApplicationDefaults> result = await companyBrandingService.GetCompanyBrandingTheme(resourcetype, Category, finxContext.TenantId.Value, Key);

            return GetResponse(result);
        }
    }
}
