/*
 * A base OData controller that fills the injected FinxContext from request headers when it is
 * constructed, and sets the OData time zone to UTC when it is initialized.
 */
using System;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;

namespace MelriTro.SharedInfra
{
    public class FinxOdataController : ODataController
    {
        public FinxOdataController(FinxContext context)
        {
            // The helper changes and returns the same instance, so the caller's context is updated
            // even though the reassignment only affects the parameter.
            context = PrepareContextFromHeader(context);
        }

        private FinxContext PrepareContextFromHeader(FinxContext context)
        {
            return FinxHelper.PrepareContextFromHeader(context);
        }

        protected override void Initialize(HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            // Sets the time zone that OData uses for DateTime values to UTC for this controller's
            // configuration.
            controllerContext.Configuration.SetTimeZoneInfo(TimeZoneInfo.Utc);
        }
    }
}
