/*
 * Exposes SOAP and WSDL endpoints over ASP.NET Web API and hands every request to the injected
 * IWSDLService. Tenant- and teamspace-scoped routes serve a WSDL document on GET and run a raw
 * SOAP call on POST. The other routes require account, user and internal-API authorization and
 * pass JSON bodies to the service. Their results go through the base class's GetResponse. For SOAP
 * calls, the service name is read from the SOAPAction header, and the first element inside the
 * SOAP Body is forwarded as XML text.
 */
using Microsoft.AspNet.OData.Query;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Xml.Linq;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Validators;
using MelriTro.SharedInfra.IServices.IS;

namespace Talberen.IntSvr.Server.Controllers
{
    [RoutePrefix("api/v1/is")]
    public class WsdlController : FinxApiController
    {
        /// <summary>
        /// Service set by the constructor; every action delegates its work to it.
        /// </summary>
        private readonly IWSDLService _wsdlService = null;
        private readonly FinxContext finxContext = null;

        /// <summary>
        /// The context is passed to the base controller and also kept in finxContext.
        /// </summary>
        public WsdlController(IWSDLService formService, FinxContext context) : base(context)
        {
            finxContext = context;
            _wsdlService = formService;
        }

        [HttpGet]
        [Route("t/{tenantId}/a/{teamspaceid}")]
        public async Task<HttpResponseMessage> GetWsdl([FromUri] Guid tenantId, [FromUri] Guid teamspaceid, ODataQueryOptions<string> odataQueryOptions)
        {
            // The service name comes from the "name" query-string parameter, not from the route,
            // and may be null when the parameter is absent.
            string serviceName = HttpContext.Current.Request.QueryString["name"];
            var serviceResponse = await _wsdlService.GetWsdl(serviceName, teamspaceid, tenantId);
            // Only a NotFound status becomes a 404 carrying the service errors; any other status
            // falls through to a 200 response built from Result.
            if (serviceResponse.ResponseStatus == ResponseStatus.NotFound)
                return Request.CreateResponse(HttpStatusCode.NotFound, serviceResponse.Errors);

            var httpResponse = new HttpResponseMessage();
            // Result is turned into text with ToString and sent as UTF-8 application/xml.
            httpResponse.Content = new StringContent(serviceResponse.Result.ToString(), Encoding.UTF8, "application/xml");
            httpResponse.StatusCode = HttpStatusCode.OK;
            return httpResponse;
        }

        [HttpHead]
        [Route("Validate/{ServiceName}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ISInternalAPI)]
        public async Task<IHttpActionResult> CheckServiceByName(string serviceName)
        {
            var serviceResponse = await _wsdlService.CheckServiceByName(serviceName);

            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("OfflineWsdl")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ISInternalAPI)]
        public async Task<IHttpActionResult> GenerateWsdl([FromBody] PublishRequestEntity publishEntity)
        {
            var serviceResponse = await _wsdlService.GenerateWsdl(publishEntity);

            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("Publish")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ISInternalAPI)]
        public async Task<IHttpActionResult> Publish([FromBody] PublishRequestEntity executionEntity)
        {
            var serviceResponse = await _wsdlService.Publish(executionEntity);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("Execute")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ISInternalAPI)]
        public async Task<IHttpActionResult> Execute([FromBody] ExecutionEntity executionEntity)
        {
            // Execute and ExecuteJson differ only in the PayloadType passed to the service: Object
            // here, Json there.
            var serviceResponse = await _wsdlService.Execute(executionEntity, PayloadType.Object);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("ExecuteJson")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ISInternalAPI)]
        public async Task<IHttpActionResult> ExecuteJson([FromBody] ExecutionEntity executionEntity)
        {
            var serviceResponse = await _wsdlService.Execute(executionEntity, PayloadType.Json);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("t/{tenantId}/a/{teamspaceid}")]
        public async Task<HttpResponseMessage> ExecuteSoap([FromUri] Guid tenantId, [FromUri] Guid teamspaceid)
        {
            // The raw request body is read as one string, because a SOAP envelope is not
            // model-bound.
            StreamReader sr = new StreamReader(HttpContext.Current.Request.InputStream);
            var stream = sr.ReadToEnd();
            var xDoc = XDocument.Load(new StringReader(stream));
            // Every element is renamed to its local name, which drops namespaces and prefixes, so
            // that Descendants("Body") below matches soap:Body or any other prefixed Body.
            foreach (var el in xDoc.Descendants())
            {
                el.Name = el.Name.LocalName;
            }
            // First throws InvalidOperationException if there is no Body element; FirstNode is the
            // operation element inside Body, which becomes the payload.
            var unwrappedResponse = xDoc.Descendants("Body").First().FirstNode;

            var executionEntity = new ExecutionEntity();
            executionEntity.ServiceName = GetServiceName(HttpContext.Current.Request.Headers["SOAPAction"]);

            var serviceResponse = await _wsdlService.ExecuteInfoPath(executionEntity, unwrappedResponse.ToString(), tenantId, teamspaceid);
            var httpResponse = new HttpResponseMessage();
            // Result is returned as text/xml with status 200 whatever the service outcome.
            httpResponse.Content = new StringContent(serviceResponse.Result, Encoding.UTF8, "text/xml");
            httpResponse.StatusCode = HttpStatusCode.OK;
            return httpResponse;
        }

        /// <summary>
        /// Pulls the service name from a SOAPAction value; a null or empty action gives an empty
        /// name.
        /// </summary>
        private string GetServiceName(string strAction)
        {
            string serviceName = string.Empty;
            if (!string.IsNullOrEmpty(strAction))
            {
                // Strips the quotes that SOAPAction values are usually wrapped in before matching.
                strAction = strAction.Replace("\"", string.Empty);
                string pattern = @"^([\w]+://[\w\./]+)/W([\w]*)Service/([\w]+)\((.+)\)$";
                Match match = Regex.Match(strAction, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                if (match.Groups.Count == 5)
                    serviceName = HttpUtility.UrlDecode(match.Groups[4].Value, Encoding.UTF8);
                else
                    throw new Exception("Invalid SOAP Action in the request message.");
            }

            return serviceName;
        }
    }
}
