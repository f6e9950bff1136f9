/*
 * Saves form file blobs and reads them back, and builds a JSON map of promoted field values from a
 * submitted form's XML. SaveFormFileAsync stamps the creator and time, maps the model to an
 * entity, persists it and optionally writes an audit record. GetPromotedFieldsJsonString reads the
 * promotion metadata of the latest active script for the current tenant and teamspace. For each
 * entry it either copies a stored value or extracts one from the form XML. To do that it uses node
 * names and aggregation functions that GetPromotedFields reads from the solution's "manifest.xsf",
 * which it fetches through GetFormFilebyProcDefIDAsync.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.IO;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.FR.Services
{
    public class FormFileService 
        : IFormFileService
    {

        private readonly IFormFileRepository iFormFileRepository = null;

        /// <summary>
        /// Supplies the logged-in user id for stamping and auditing, and the tenant and teamspace
        /// ids that scope the script lookup.
        /// </summary>
        private readonly FinxContext finxContext = null;

        private readonly ILogger<FormFileService> Logger;

        private readonly IAuditLog AuditLogger = null;

        private readonly IFileInfoScriptRepository _fileInfoScriptRepository = null;

        private readonly IProcDefRepository _procDefRepository;

        public FormFileService(FinxContext finxContext, IFormFileRepository formFileRepository, ILogger<FormFileService> Logger,
            IAuditLog auditLogger, IFileInfoScriptRepository fileInfoScriptRepository, IProcDefRepository procDefRepository)
          
        {
            this.finxContext = finxContext;
            this.iFormFileRepository = formFileRepository;
            this.Logger = Logger;
            this.AuditLogger = auditLogger;
            this._fileInfoScriptRepository = fileInfoScriptRepository;
            this._procDefRepository = procDefRepository;
        }

        public async Task<ServiceResponse<FormFile>> SaveFormFileAsync(FormFile formFile)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<FormFile> serviceResponse = new ServiceResponse<FormFile>();

            // Any CreatedBy or CreationDate the caller set is overwritten with the current user id
            // and the UTC time.
            formFile.CreatedBy = finxContext.LoggedInUserId.Value;
            formFile.CreationDate = DateTime.UtcNow;

            var formFilesMap = FRMap.mapper.Map<FormFile, FR_FileBlob_FormsFile>(formFile);

            FR_FileBlob_FormsFile AddedFile = iFormFileRepository.Add(formFilesMap);

            // The save has to finish before the mapping below, because the response and the audit
            // record are both built from the same entity instance that was added.
            _ = await iFormFileRepository.SaveChangesAsync();

            // Return value from Repository
            FormFile Response = FRMap.mapper.Map<FR_FileBlob_FormsFile, FormFile>(AddedFile);

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = Response;

            Logger.LogDebug("File saved -{0}", formFile.FileName);

            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = JsonConvert.SerializeObject(AddedFile);
                // The audit is recorded against FormId with an empty old-values string, since this
                // is an insert; the new values are the entity serialized as JSON.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.ProcDef, AddedFile.FormId, string.Empty, newValues, "Added new form", EnumActivity.None);
            }

            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        public async Task<ServiceResponse<FormFile>> GetFormFilebyProcDefIDAsync(Guid procDefId, string type, string FileName)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<FormFile> serviceResponse = new ServiceResponse<FormFile>();

            // The stored FileName includes the extension, so the name is rebuilt from both
            // arguments: "manifest" with type "xsf" matches "manifest.xsf".
            var fileBlob = await iFormFileRepository.GetSingle(x => x.FormId == procDefId && x.Type == type && x.FileName == FileName + "." + type);
            if (fileBlob != null)
            {
                // Only these five properties are copied; the returned model leaves every other
                // property at its default.
                FormFile formFile =
                new FormFile
                {
                    SolutionID = fileBlob.SolutionID,
                    Type = fileBlob.Type,
                    FileName = fileBlob.FileName,
                    FileContent = fileBlob.FileContent,
                    Version = fileBlob.Version
                };
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = formFile;
                Logger.LogDebug("GetLatestSolutionFileAsync Ended");
                return serviceResponse;

            }
            else
            {
                // Result is not set on this path, and GetPromotedFields checks Result for null to
                // detect a missing file.
                Logger.LogError("File Name" + FileName + "doesn't exists");
                serviceResponse.ResponseStatus = ResponseStatus.DataError;
                serviceResponse.AddError("FormFile_NOT_FOUND", "Form File not found");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }



        }

        public async Task<string> GetPromotedFieldsJsonString(Guid solutionId, string formXml)
        {
            // With no matching script, FirstOrDefaultAsync yields null and the method returns
            // "{}".
            var scriptresponse = await (_fileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId
                                        && x.ScriptId == solutionId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active)).FirstOrDefaultAsync();
            // Keyed by RuntimeId; Dictionary.Add throws if two metadata entries share a RuntimeId.
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (scriptresponse?.PropertyPromotionMetadata != null)
            {
                List<PropertyPromotionFields> ExistingProp = JsonConvert.DeserializeObject<List<PropertyPromotionFields>>(scriptresponse.PropertyPromotionMetadata);
                XmlDocument formXmlDoc = new XmlDocument();
                // The form XML is parsed only when metadata exists, and LoadXml throws on
                // malformed input.
                formXmlDoc.LoadXml(formXml);
                XmlNamespaceManager xmlNamespaceManager = LoadXmlNamespace(formXmlDoc);

                foreach (PropertyPromotionFields item in ExistingProp)
                {
                    string fieldName = item.name;
                    string fieldInternalName = item.RuntimeId;
                    string fieldValue = string.Empty;

                    // This runs once per metadata entry and reloads the manifest each time. When
                    // no manifest exists it returns an empty list, and the defaults below apply.
                    List<FormElementPromotionInfo> formElementPromotionInfos = await GetPromotedFields(solutionId);
                    FormElementPromotionInfo promotedElement = formElementPromotionInfos.FirstOrDefault(e => e.PromotedName == fieldName);
                    // "first" stays the function when the manifest has no entry for this name or
                    // the entry has no aggregation attribute.
                    string promotionFunction = "first";

                    if (promotedElement != null)
                    {
                        fieldName = promotedElement.NodeName;
                        // Only the text after the last colon is kept: "/my:root/my:Total" becomes
                        // "Total". With no colon, LastIndexOf gives -1, so the whole string is
                        // kept.
                        fieldName = fieldName.Substring(fieldName.LastIndexOf(":") + 1);

                        if (!string.IsNullOrWhiteSpace(promotedElement.PromotionFunction))
                        {
                            promotionFunction = promotedElement.PromotionFunction;
                        }
                    }

                    if (item.sync)
                    {
                        // Searches the whole document for elements with this local name in the
                        // namespace bound to "my". The prefix resolves only if the form's root
                        // element declares xmlns:my.
                        XmlNodeList allNodes = formXmlDoc.SelectNodes("//my:" + fieldName, xmlNamespaceManager);

                        // "merge" and "plaintext" both join every match's InnerText with commas:
                        // nodes "a", "b", "c" give "a,b,c". With no matches the value stays empty.
                        if (promotionFunction.Equals("merge", StringComparison.InvariantCultureIgnoreCase) ||
                            promotionFunction.Equals("plaintext", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (allNodes.Count > 0)
                            {
                                StringWriter sw = new StringWriter();
                                for (int i = 0; i < allNodes.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        sw.Write(",");
                                    }
                                    XmlNode theNode = allNodes[i];
                                    sw.Write(theNode.InnerText);
                                }
                                sw.Close();
                                fieldValue = sw.ToString();
                            }
                        }
                        else if (promotionFunction.Equals("count", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A form with no matching nodes yields "0" rather than an empty value.
                            fieldValue = allNodes == null ? "0" : allNodes.Count.ToString();
                        }
                        else if (promotionFunction.Equals("last", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (allNodes.Count > 0)
                            {
                                // Takes the match that appears last in document order.
                                XmlNode theNode = allNodes[allNodes.Count - 1];
                                fieldValue = theNode.InnerText;
                            }
                        }
                        else if (promotionFunction.Equals("first", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (allNodes.Count > 0)
                            {
                                XmlNode theNode = allNodes[0];
                                fieldValue = theNode.InnerText;
                            }
                        }
                        // A function name not handled above leaves fieldValue as an empty string.
                        values.Add(fieldInternalName, fieldValue);
                    }
                    else
                    {
                        // Entries not marked sync keep the value stored in the metadata, whatever
                        // the form contains.
                        values.Add(fieldInternalName, item.value);
                    }
                }
            }
            // For example, {"r1":"a,b","r2":"3"}.
            return JsonConvert.SerializeObject(values);

        }

        private async Task<List<FormElementPromotionInfo>> GetPromotedFields(Guid solutionId)
        {
            List<FormElementPromotionInfo> returnElements = new List<FormElementPromotionInfo>();

            // If no process definition points to this solution, FirstOrDefaultAsync gives
            // Guid.Empty, and that id is then used in the manifest lookup.
            Guid procDefId = await _procDefRepository.GetFormSolutionQuery(f => f.ScriptSolutionId == solutionId).Select(f => f.ID).FirstOrDefaultAsync();
            
            ServiceResponse<FormFile> manifestDataService = await GetFormFilebyProcDefIDAsync(procDefId, "xsf", "manifest");
            if (manifestDataService.Result == null)
            {
                return returnElements;
            }

            // The manifest bytes are decoded as UTF-8 before parsing.
            string manifestData = System.Text.Encoding.UTF8.GetString(manifestDataService.Result.FileContent);
            
            XmlDocument xmlDocumentManifest = new XmlDocument();
            xmlDocumentManifest.LoadXml(manifestData);
            XmlNamespaceManager manifestNamespace = LoadXmlNamespace(xmlDocumentManifest);

            // Each xsf:field under listProperties/fields describes one promoted field. The "xsf"
            // prefix must be declared on the manifest's root element.
            XmlNodeList theNodeList = xmlDocumentManifest.SelectNodes("/xsf:xDocumentClass/xsf:listProperties/xsf:fields/xsf:field", manifestNamespace);

            foreach (XmlNode theNode in theNodeList)
            {
                // aggregation is optional and becomes null when absent. The name, node and type
                // attributes are read directly, so each field element must carry them.
                string theAggregation = (theNode.Attributes["aggregation"] != null) ? theNode.Attributes["aggregation"].Value : null;

                returnElements.Add(new FormElementPromotionInfo()
                {
                    PromotedName = theNode.Attributes["name"].Value,
                    NodeName = theNode.Attributes["node"].Value,
                    NodeType = theNode.Attributes["type"].Value,
                    PromotionFunction = theAggregation
                });
            }
            return returnElements;
        }

        private XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
        {
            XmlNamespaceManager _xml = null;
            // Returns null when there is no document or root element. Callers pass documents that
            // were already loaded, so a root exists there.
            if (xmlDoc != null && xmlDoc.DocumentElement != null)
            {
                _xml = new XmlNamespaceManager(xmlDoc.NameTable);
                foreach (XmlAttribute item in xmlDoc.DocumentElement.Attributes)
                {
                    // Only prefixed declarations are registered: xmlns:my="…" adds prefix "my",
                    // taken from the text after the 6-character "xmlns:". A default xmlns
                    // declaration is not added, and neither are declarations below the root.
                    if (item != null && item.Name.IndexOf("xmlns:", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        string itemName = item.Name.Substring(6);
                        _xml.AddNamespace(itemName, item.Value);
                        continue;
                    }
                }
            }
            return _xml;
        }
    }

}
