/*
 * Handles a multipart form post whose "action" field picks one of three steps. uploadFile saves a
 * single uploaded file into a per-user temporary directory and reports it as one importable item.
 * extractItems reads chosen items back from that directory as base64 content. createMapping hands
 * base64 source bytes and a JSON parameter string to the import service. The first two steps share
 * state only through the directory path kept in application state under the user's name, so a
 * user's uploadFile must run before their extractItems. Every branch fills one ServiceResponse,
 * which GetResponse turns into the HTTP result.
 */
using AutoMapper;
using Microsoft.AspNet.OData.Routing;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Validators;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlTypes;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.IO;
using System.Web;
using System.Web.Http.Results;
using Newtonsoft.Json;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.WF.Controllers
{
    [RoutePrefix("api/v1/wf/import")]
    [ValidateAccountAndUser]
    public class ImportController : FinxApiController
    {
        private readonly IImportService importService = null;
        private readonly FinxContext finxContext = null;

        public ImportController(IImportService import, FinxContext finxContext) : base(finxContext)
        {
            importService = import;
            this.finxContext = finxContext;
        }
        [HttpPost]
        [Route("importfile")]
        [Authorize]

        public async Task<IHttpActionResult> ImportFile()
        {
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            var result = "";


            string fileName = null;
            string url = null;
            FileInfo importFileInfo = null;
            HttpContext context = HttpContext.Current;

            HttpPostedFile uploadedfile = null;
            var httpRequest = context.Request;
            string action = context.Request.Form["action"];

            // Only a request carrying exactly one file sets uploadedfile; with none or several it
            // stays null and the uploadFile branch is skipped.
            if (httpRequest.Files != null && httpRequest.Files.Count == 1)
            {
                uploadedfile = httpRequest.Files[0];
                fileName = uploadedfile.FileName;
                string fileType = uploadedfile.ContentType;

            }
            else
            {
            }

            if (action.Equals("uploadFile") && (uploadedfile != null || url != null))
            {

                // Use application space for import directory (in which to extract the file)
                string importPath = null;
                // The directory is created on a user name's first upload and reused after that, so
                // files from several uploads collect in it and extractItems can find them in a
                // later request.
                string importDirectory = (string)context.Application["importDirectory_" + context.User.Identity.Name];
                if (importDirectory == null)
                {
                    importDirectory = GetTemporaryDirectory();
                    context.Application["importDirectory_" + context.User.Identity.Name] = importDirectory;
                }
                if (url != null)
                {
                }
                else
                {
                    // FileInfo.Name keeps only the last path segment, so a client file name such
                    // as C:\docs\a.txr is saved as a.txr in the import directory.
                    importFileInfo = new FileInfo(fileName);
                    importPath = Path.Combine(importDirectory, importFileInfo.Name);
                    uploadedfile.SaveAs(importPath);
                }

                // The extension check ignores case, so a.TXR counts as a transaction; any
                // extension other than .txr or .qsq still saves the file but leaves the response
                // at its default values.
                if (importFileInfo.Extension.ToLower().Equals(".txr"))
                {
                    var txr = new { type = "wstransaction", name = importFileInfo.Name };
                    var resultObj = new
                    {
                        name = fileName,
                        status = "OK",
                        items = new[] { txr }
                    };
                    serviceResponse.Result = resultObj;
                    serviceResponse.ResponseStatus = ResponseStatus.Success;

                }
                else if (importFileInfo.Extension.ToLower().Equals(".qsq"))
                {
                    var txr = new { type = "wsquery", name = importFileInfo.Name };
                    var resultObj = new
                    {
                        name = fileName,
                        status = "OK",
                        items = new[] { txr }
                    };
                    serviceResponse.Result = resultObj;
                    serviceResponse.ResponseStatus = ResponseStatus.Success;

                }
            }
            else if (action.Equals("extractItems"))
            {
                string file = context.Request.Form["file"];
                List<ImportItem> itemList = new List<ImportItem>();
                // Each form key starting with item_ carries a value of the form type_name; for
                // wsquery_report.qsq the prefix wsquery_ matches, giving type wsquery and name
                // report.qsq.
                foreach (string key in context.Request.Form.Keys)
                    if (key.StartsWith("item_"))
                    {
                        string itemID = context.Request.Form[key];
                        foreach (string itemType in ITEMTYPES)
                        {
                            string prefix = itemType + "_";
                            if (itemID.StartsWith(prefix))
                            {
                                ImportItem item = new ImportItem { type = itemType, name = itemID.Substring(prefix.Length), url = url };
                                // add item file content
                                string txrPath = Path.Combine((string)context.Application["importDirectory_" + context.User.Identity.Name], Path.GetFileName(item.name));
                                item.content = Convert.ToBase64String(File.ReadAllBytes(txrPath));
                                itemList.Add(item);
                            }
                        }
                    }
                // The posted file name, not the item list, decides the result shape: a name ending
                // in .xml or .wsslnc, in any letter case, adds isSolution = true.
                if (file.ToLower().EndsWith(".xml") || file.ToLower().EndsWith(".wsslnc"))
                {

                    var resultObj = new
                    {
                        status = "OK",
                        items = itemList.ToArray(),
                        isSolution = true
                    };
                    serviceResponse.Result = resultObj;
                    serviceResponse.ResponseStatus = ResponseStatus.Success;
                }
                else
                {
                    var resultObj = new
                    {
                        status = "OK",
                        items = itemList.ToArray()
                    };
                    serviceResponse.Result = resultObj;
                    serviceResponse.ResponseStatus = ResponseStatus.Success;

                }
            }
            else if (action.Equals("createMapping"))
            {
                // src must be valid base64 or FromBase64String throws; the service's response
                // replaces the one built above.
                byte[] src = Convert.FromBase64String(context.Request.Form["src"]);
                String paramsJson = context.Request.Form["params"];
                serviceResponse = await importService.CreateMapping(src, paramsJson);
            }


            // An action value that matches none of the branches returns the newly constructed,
            // unset ServiceResponse.
            return this.GetResponse(serviceResponse);
        }

        /// <summary>
        /// Prefixes recognised in posted item values; a value whose prefix matches none of these
        /// adds no item.
        /// </summary>
        static string[] ITEMTYPES = { "workflow", "form", "wstransaction", "wsquery", "salesforce", "webservice", "odata", "schemaObject", "JS", "CSS", "JSREF", "CSSREF", "dataConnection", "nameTemplate", "transactionMapping", "queryMapping", "salesforceMapping", "webserviceMapping" };

        public static string GetTemporaryDirectory()
        {
            string tempDirectory = System.IO.Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }
    }


    /// <summary>
    /// Serialized into the extractItems result; content holds the item file's bytes as base64, and
    /// type and name come from splitting the posted item value.
    /// </summary>
    public class ImportItem
    {
        public string name { get; set; }
        public string type { get; set; }
        public string url { get; set; }
        public string content { get; set; }
    }
}
