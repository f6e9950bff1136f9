/*
 * Creates, replaces, edits and deletes form data items and their supporting-document attachments,
 * scoped to the tenant and teamspace of the context. SubmitSync hands a JSON payload to
 * DataItemProcessor, which either builds a new item or deletes the stored one and adds a rebuilt
 * row under the same DataFileID, with supporting documents built by SupportingFilesProcessor. The
 * attachment methods keep three things in step: the supporting-document collection, the
 * AttachmentXml document of Attachment nodes, and the comma-joined SupportingDocs name list.
 * AddFormItemAttachments may call DeleteFormAttachments first and then reloads the item before
 * adding files. Each public method stages changes on the repositories and commits them with
 * SaveChangesAsync at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using Microsoft.Extensions.Logging;
using System.Data.Entity;
using Newtonsoft.Json.Linq;
using System.IO;
using MelriTro.SharedInfra.IServices;
using System.Xml;
using Newtonsoft.Json;
using MelriTro.DAL.Repositories;
using MelriTro.SharedInfra.Extensions;
using MelriTro.SharedInfra.Services;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        /// <summary>
        /// Passes a null file dictionary, so supporting documents from the payload are created
        /// without blobs. It reports success whenever DataItemProcessor returns; any exception from
        /// it propagates to the caller instead of becoming a failure response.
        /// </summary>
        public async Task<MelriTro.SharedInfra.ServiceResponse<bool>> SubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId, Guid SolutionId)
        {
            await DataItemProcessor(finxContext, JsonObj, null, triggerWF, LibraryId, SolutionId);
            return new ServiceResponse<bool> { ResponseStatus = ResponseStatus.Success, Result = true };
        }

        private async Task DataItemProcessor(FinxContext finxContext, JObject JsonObj, Dictionary<string, byte[]> FileDictionary, bool triggerWF, Guid LibraryId, Guid SolutionId)
        {
            /*This method will be used to process JSON data received after call for autofill*/
            Logger.LogDebug("Entering");
            // These payload keys are required: a missing key makes the cast or the .Value access
            // throw before anything is staged or saved.
            var FormExcelID = (Guid)JsonObj["FormExcelId"];
            var formxml = ((JValue)JsonObj["FormXML"]).Value.ToString();
            var formDescription = ((JValue)JsonObj["FormDescription"]).Value.ToString();
            var promotedFields = await _formFileService.GetPromotedFieldsJsonString(FormExcelID, formxml);  //getting promoted fields
            var SolutionName = ((JValue)JsonObj["SolutionName"]).Value.ToString();
            bool isNewDataItem = (bool)JsonObj["isNewDataItem"];
            var Title = ((JValue)JsonObj["Title"]).Value.ToString();
            // For an existing item the new row reuses FormItemId, so the delete-then-add below
            // replaces the stored row while keeping its id; only a new item gets a fresh GUID.
            var _dataFileID = isNewDataItem ? Guid.NewGuid() : (Guid)JsonObj["FormItemId"];
            // Every submitted row starts as version 1, unlocked, marked latest, with State 0, and
            // both created and modified stamps set to the caller and the current UTC time.
            var formItem = new FR_FileInfo_DataFiles() { TenantId = finxContext.TenantId.Value, CreatedBy = finxContext.LoggedInUserId, CreatedDate = DateTime.UtcNow, IsLatest = true, Locked = false, State = 0, Version = 1, Title = Title,
                TeamspaceId = finxContext.TeamspaceId.Value, DataFileID = _dataFileID, StoreId = FormExcelID, ModifiedBy = finxContext.LoggedInUserId, ModifiedDate = DateTime.UtcNow, LockedBy = null,
                FormXml = formxml, PropPromotionValues = promotedFields , ScriptName = SolutionName , ScriptStoreId = LibraryId , AutoRunTime = Convert.ToDateTime("1900-01-01"),Description = formDescription
            };

            if (isNewDataItem)
            {
                // A new item has no stored attachments, so it starts from the default attachment
                // XML.
                formItem.AttachmentXml = ReturnDefaultAttachmentXml();
            }
            else
            {
                // SingleOrDefaultAsync throws if more than one row matches the tenant, teamspace
                // and id.
                var existingItem = await fileInfoDataFileRepository.Get((x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == _dataFileID)).SingleOrDefaultAsync(); //getting existing item from table
                // The attachment XML carries over from the stored row, but its supporting
                // documents are discarded and rebuilt from the payload below.
                formItem.AttachmentXml = existingItem.AttachmentXml;
                if (existingItem.FR_FileInfo_SupportingDocuments.Count > 0)
                {
                    // The collection is copied to a list first so that removing entries from the
                    // navigation collection does not disturb the loop that walks it.
                    List<FR_FileInfo_SupportingDocuments> supportingDocs = existingItem.FR_FileInfo_SupportingDocuments.ToList();
                    for (int counter = 0; counter < supportingDocs.Count; counter++)
                    {
                        existingItem.FR_FileInfo_SupportingDocuments.Remove(supportingDocs[counter]);
                        _supportingFileRepository.DeleteCascading(supportingDocs[counter]);
                    }
                }
                // The old row is deleted and the new row with the same DataFileID is added; both
                // are only staged and reach the database together at SaveChangesAsync.
                fileInfoDataFileRepository.DeleteCascading(existingItem);
            }

            // technically supporting documents at this point wont contain files
            var supportingDocuments = SupportingFilesProcessor(finxContext, FileDictionary, JsonObj, LibraryId, SolutionId);

            // Documents built from the payload become the new row's only supporting documents.
            formItem.FR_FileInfo_SupportingDocuments = supportingDocuments;
            fileInfoDataFileRepository.Add(formItem);

            if (isNewDataItem)
            {
                // Only a brand-new item grants the caller Viewer permission; a replaced item gets
                // no permission change here.
                await authorizationService.UpdateDataItemPermission(_dataFileID, (long)SharedInfra.Enums.EnumRoleMask.Viewer, (int)SharedInfra.Enums.EnumPermissionUpdate.Add,
                    (new List<Guid> { finxContext.LoggedInUserId.Value }), false);
            }

            // A single save commits the delete of the old row, the add of the new one and its
            // supporting documents.
            await fileInfoDataFileRepository.SaveChangesAsync();

            Logger.LogDebug("Exiting");
        }
        /// <summary>
        /// Creates a new item from explicit values instead of a JSON payload and returns the
        /// generated DataFileID.
        /// </summary>
        public async Task<Guid> CreateNewFormItem(FinxContext finxContext, Guid LibraryId, Guid SolutionId, string title, string formXml, string description, string SolutionName)
        {
            Logger.LogDebug("Entering");

            //Get Excel file associated with the Solution
            var ExcelSolutionId = await composerPackageRepository.Get(x => x.TenantId == finxContext.TenantId.Value
                                                                    && x.TeamspaceID == finxContext.TeamspaceId.Value && x.ExcelSolutionId == SolutionId 
                                                                    && x.IsLatest == true)
                                                                    .Select(x => x.ExcelSolutionId)
                                                                    .FirstOrDefaultAsync();

            // State is left at its default here, and the promoted fields are computed from
            // SolutionId and the given form XML.
            var formItem = new FR_FileInfo_DataFiles()
            {
                TenantId = finxContext.TenantId.Value,
                CreatedBy = finxContext.LoggedInUserId.Value,
                CreatedDate = DateTime.UtcNow,
                IsLatest = true,
                Locked = false,
                Version = 1,
                Title = title,
                TeamspaceId = finxContext.TeamspaceId.Value,
                DataFileID = Guid.NewGuid(),
                StoreId = ExcelSolutionId.Value,
                ModifiedBy = finxContext.LoggedInUserId.Value,
                ModifiedDate = DateTime.UtcNow,
                LockedBy = null,
                FormXml = formXml,
                ScriptName = SolutionName,
                ScriptStoreId = LibraryId,
                AutoRunTime = Convert.ToDateTime("1900-01-01"),
                Description = description,
                AttachmentXml = ReturnDefaultAttachmentXml(),
                PropPromotionValues = await _formFileService.GetPromotedFieldsJsonString(SolutionId, formXml)
            };
            //Created By user should have permissin to view the item
            List<Guid> LoggedInuser = new List<Guid>();
            // The creating user is the only entry in the list passed to the permission update.
            LoggedInuser.Add(finxContext.LoggedInUserId.Value);

            fileInfoDataFileRepository.Add(formItem);
            // The permission update is requested before the row is saved, using the DataFileID
            // already generated in memory.
            await authorizationService.UpdateDataItemPermission(formItem.DataFileID, (long)SharedInfra.Enums.EnumRoleMask.Viewer, (int)SharedInfra.Enums.EnumPermissionUpdate.Add,
                    LoggedInuser, false);

            await fileInfoDataFileRepository.SaveChangesAsync();

            Logger.LogDebug("Exiting");
            return formItem.DataFileID;
        }

        /// <summary>
        /// Only fields named in fieldsToUpdate change, matched by exact, case-sensitive string
        /// comparison; for example ["Description"] leaves FormXml and the promoted values untouched
        /// but still refreshes the modified stamps.
        /// </summary>
        public async Task UpdateFormItem(FinxContext finxContext, Guid dataItemId, string formXml, string formDescription, List<string> fieldsToUpdate)
        {
            Logger.LogDebug("Entering");
            // Only the latest, active version of the item can be updated.
            var formItem = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == dataItemId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();
            if (formItem == null)
            {
                throw new FinxException("DataFile_NOT_FOUND", "Data File not Found");
            }
            if (fieldsToUpdate.Contains("FormXml"))
            {
                if (string.IsNullOrEmpty(formXml))
                {
                    throw new FinxException("Required_FormXml", "Form Excel is required");
                }
                formItem.FormXml = formXml;
                // Promoted values are recomputed against the item's StoreId whenever the XML
                // changes, so the two stay consistent.
                formItem.PropPromotionValues = await _formFileService.GetPromotedFieldsJsonString(formItem.StoreId, formXml);  //getting promoted fields

            }
            if (fieldsToUpdate.Contains("Description"))
            {
                formItem.Description = formDescription;
            }
            // The modified stamps are set even when fieldsToUpdate names nothing.
            formItem.ModifiedBy = finxContext.LoggedInUserId.Value;
            formItem.ModifiedDate = DateTime.UtcNow;
            fileInfoDataFileRepository.Update(formItem);
            await fileInfoDataFileRepository.SaveChangesAsync();
            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Reads the item through the class-level finxContext rather than a parameter and blocks on
        /// the query through Result.
        /// </summary>
        public String GetFormAttachmentXML(Guid dataItemId)
        {
            var formItemAttachmentXML = fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == dataItemId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();
            return formItemAttachmentXML.Result.AttachmentXml;
        }

        
        /// <summary>
        /// This function is to add attachments which comes from design studio
        /// </summary>
        public async Task AddFormItemAttachments(Guid dataItemId, List<FormAttachmentFile> filesToAdd, List<string> dontReplaceBindings)
        {
            // Looks up the latest active item and throws the not-found error when there is none.
            Logger.LogDebug("Entering");
            var formItem = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == dataItemId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();
            if (formItem == null)
            {
                throw new FinxException("DataFile_NOT_FOUND", "Data File not Found");
            }
            // Collects the new file names, each prefixed with a comma; the leading comma is
            // trimmed after the loop.
            string nameString = string.Empty;
            List<FR_FileInfo_SupportingDocuments> newsupportingDocs = new List<FR_FileInfo_SupportingDocuments>();
            var attachmentXml = formItem.AttachmentXml;
            // A blank stored XML falls back to the default so that LoadXml has a document to
            // parse.
            if (string.IsNullOrWhiteSpace(attachmentXml))
            {
                attachmentXml = ReturnDefaultAttachmentXml();
            }
            XmlDocument formXmlDoc = new XmlDocument();
            formXmlDoc.LoadXml(attachmentXml);

            List<string> existingFiles = new List<string>();

            // Existing attachment names are stored lowercased, so the clash checks below ignore
            // case.
            XmlNodeList nodeToBeRemoved = formXmlDoc.SelectNodes("//Attachment");
            foreach (XmlNode nodeExisting in nodeToBeRemoved)
            {
                XmlAttribute nameAttribute = nodeExisting.Attributes["Name"];
                if (nameAttribute != null && !string.IsNullOrWhiteSpace(nameAttribute.Value))
                {
                    existingFiles.Add(nodeExisting.Attributes["Name"].Value.ToLower());
                }

            }
            List<string> filesToRemove = new List<string>();
            foreach (var item in filesToAdd)
            {
                // A name clash with a binding that is not in dontReplaceBindings queues the stored
                // documents of that name (case-insensitive) for deletion, so the new file replaces
                // them. For example, with a stored report.pdf and an incoming Report.pdf on
                // binding B1, the old file is deleted unless B1 is listed.
                if (existingFiles.Contains(item.FileName.ToLower()) && (!dontReplaceBindings.Contains(item.Binding)))
                {
                    filesToRemove.AddRange(formItem.FR_FileInfo_SupportingDocuments.Where(d => string.Equals(d.FileName, item.FileName, StringComparison.OrdinalIgnoreCase)).Select(d => d.FileName));
                }
                else if (existingFiles.Contains(item.FileName.ToLower()) && (dontReplaceBindings.Contains(item.Binding)))
                {
                    // A clash on a protected binding keeps the old file and renames the incoming
                    // one; FileName is changed in place, so the loop below uses the new name.
                    item.FileName = GetFileName(item.FileName, existingFiles);
                }

            }
            // DeleteFormAttachments loads and saves the item itself, so the item and its
            // attachment XML are read again afterwards to pick up the removals.
            if (filesToRemove.Count > 0)
            {
                // remove files with same name based on the dontReplaceBindings
                await DeleteFormAttachments(dataItemId, filesToRemove);

                // update the formItem and attachmentXml and formXMlDoc after removing the files
                formItem = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == dataItemId && x.IsLatest == true).SingleOrDefaultAsync();
                attachmentXml = formItem.AttachmentXml;
                if (string.IsNullOrWhiteSpace(attachmentXml))
                {
                    attachmentXml = ReturnDefaultAttachmentXml();
                }
                formXmlDoc.LoadXml(attachmentXml);
            }

            foreach (var item in filesToAdd)
            {
                // Each incoming file gets a new document id and blob, and its StoreId is the
                // item's ScriptStoreId.
                Guid SupportingDocID = Guid.NewGuid();
                var SupportingDocument = AddSupportingFileBlob(item.FileData);
                FR_FileInfo_SupportingDocuments supportingDoc = new FR_FileInfo_SupportingDocuments()
                {
                    TenantId = finxContext.TenantId.Value,
                    CreatedBy = finxContext.LoggedInUserId.Value,
                    CreatedDate = DateTime.UtcNow,
                    IsLatest = true,
                    Locked = false,
                    Version = 1,
                    FileName = item.FileName,
                    TeamspaceId = finxContext.TeamspaceId.Value,
                    SupportingDocumentID = SupportingDocID,
                    StoreId = formItem.ScriptStoreId,
                    ModifiedBy = finxContext.LoggedInUserId.Value,
                    ModifiedDate = DateTime.UtcNow,
                    FR_FileBlob_SupportingDocuments = SupportingDocument
                };

                nameString = nameString + "," + item.FileName;
                newsupportingDocs.Add(supportingDoc);

                // Each Attachment node records Name, Binding, Index (from ControlId) and
                // AssignmentId.
                XmlNode newNode = formXmlDoc.CreateElement("Attachment");
                XmlAttribute nameAttribute = formXmlDoc.CreateAttribute("Name");
                nameAttribute.Value = item.FileName;
                newNode.Attributes.Append(nameAttribute);
                XmlAttribute bindingAttribute = formXmlDoc.CreateAttribute("Binding");
                bindingAttribute.Value = item.Binding;
                newNode.Attributes.Append(bindingAttribute);

                XmlAttribute indexAttribute = formXmlDoc.CreateAttribute("Index");
                indexAttribute.Value = item.ControlId;
                newNode.Attributes.Append(indexAttribute);
                // Appends to the document's root element only if that element is named
                // Attachments.
                formXmlDoc.SelectSingleNode("Attachments").AppendChild(newNode);
                // A blank AssignmentId is written as the empty GUID; a non-blank value that is not
                // a valid GUID makes the constructor throw.
                Guid assignmentId = Guid.Empty;
                if (!String.IsNullOrWhiteSpace(item.AssignmentId))
                {
                    assignmentId = new Guid(item.AssignmentId);
                }
                XmlAttribute assignmentAttribute = formXmlDoc.CreateAttribute("AssignmentId");
                assignmentAttribute.Value = assignmentId.ToString();
                newNode.Attributes.Append(assignmentAttribute);
                formXmlDoc.SelectSingleNode("Attachments").AppendChild(newNode);
            }
            // Example: files b.pdf and c.pdf build ",b.pdf,c.pdf", which trims to "b.pdf,c.pdf";
            // with stored SupportingDocs "a.pdf" the result is "a.pdf,b.pdf,c.pdf".
            nameString = nameString.Trim(',');
            if (!String.IsNullOrWhiteSpace(formItem.SupportingDocs))
            {
                nameString = formItem.SupportingDocs.Trim(',') + "," + nameString;
            }

            // The updated XML is written back to the item so the nodes match the documents added
            // below.
            formItem.AttachmentXml = formXmlDoc.OuterXml;
            // The new documents are added to the existing collection, and are saved as related rows
            // when the item is saved.
            foreach (var newDoc in newsupportingDocs) formItem.FR_FileInfo_SupportingDocuments.Add(newDoc);
            // The name list is saved with the item, keeping it in step with the collection and the
            // XML.
            formItem.SupportingDocs = nameString;

            formItem.ModifiedBy = finxContext.LoggedInUserId.Value;
            formItem.ModifiedDate = DateTime.UtcNow;


            fileInfoDataFileRepository.Update(formItem);
            await fileInfoDataFileRepository.SaveChangesAsync();
            Logger.LogDebug("Exiting");
        }


        /// <summary>
        /// Deletes the named supporting documents, removes their Attachment nodes and rebuilds
        /// SupportingDocs from what remains.
        /// </summary>
        public async Task DeleteFormAttachments(Guid dataItemId, List<string> filesToBeRemoved)
        {
            Logger.LogDebug("Entering");
            var formItem = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == dataItemId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();
            if (formItem == null)
            {
                throw new FinxException("DataFile_NOT_FOUND", "Data File not Found");
            }

            string nameString = string.Empty;
            var attachmentXml = formItem.AttachmentXml;
            if (string.IsNullOrWhiteSpace(attachmentXml))
            {
                // A blank stored XML falls back to the default so LoadXml can parse it.
                attachmentXml = ReturnDefaultAttachmentXml();
            }
            XmlDocument attachmentXmlDoc = new XmlDocument();
            attachmentXmlDoc.LoadXml(attachmentXml);
            List<FR_FileInfo_SupportingDocuments> newsupportingDocs = new List<FR_FileInfo_SupportingDocuments>();

            // Names are matched exactly and case-sensitively; names with no matching document are
            // ignored.
            List<FR_FileInfo_SupportingDocuments> existingItems = formItem.FR_FileInfo_SupportingDocuments.Where(f => filesToBeRemoved.Contains(f.FileName)).ToList();
            foreach (var itemToBeRemoved in existingItems)
            {
                formItem.FR_FileInfo_SupportingDocuments.Remove(itemToBeRemoved);
                // Each matched document is detached from the item and its delete is staged.
                _supportingFileRepository.DeleteCascading(itemToBeRemoved);

                // Only the first Attachment node whose Name equals the document's name is removed;
                // a document with no node leaves the XML unchanged.
                XmlNode nodeToBeRemoved = attachmentXmlDoc.SelectNodes("//Attachment").Cast<XmlNode>()
                    .FirstOrDefault(n => n.Attributes?["Name"]?.Value == itemToBeRemoved.FileName);
                if (nodeToBeRemoved != null)
                {
                    nodeToBeRemoved.ParentNode.RemoveChild(nodeToBeRemoved);
                }
            }

            // SupportingDocs is rebuilt from the remaining collection instead of being edited;
            // remaining a.pdf and c.pdf give "a.pdf,c.pdf".
            foreach (var supportingDoc in formItem.FR_FileInfo_SupportingDocuments)
            {
                nameString = nameString + supportingDoc.FileName + ",";
            }
            formItem.ModifiedBy = finxContext.LoggedInUserId.Value;
            formItem.ModifiedDate = DateTime.UtcNow;
            formItem.SupportingDocs = nameString.Trim(',');
            formItem.AttachmentXml = attachmentXmlDoc.OuterXml;
            fileInfoDataFileRepository.Update(formItem);
            // The data-file repository saves first, then the supporting-file repository commits
            // its own staged deletes.
            await fileInfoDataFileRepository.SaveChangesAsync();
            await _supportingFileRepository.SaveChangesAsync();
            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Serializes a new entity holding only DataFileID, FormXml and Description; every other
        /// property is written at its default value.
        /// </summary>
        private string GetFormValues(FR_FileInfo_DataFiles data)
        {
            var dynamicObject = new FR_FileInfo_DataFiles();
            dynamicObject.DataFileID = data.DataFileID;
            dynamicObject.FormXml = data.FormXml;
            dynamicObject.Description = data.Description;
            return JsonConvert.SerializeObject(dynamicObject);
        }

        /// <summary>
        /// Deletes an active item with its supporting documents. There is no IsLatest filter, so
        /// several active versions of the same id make SingleOrDefaultAsync throw.
        /// </summary>
        public async Task DeleteFormItem(FinxContext finxContext, Guid dataItemId)
        {
            Logger.LogDebug("Entering");
            var formItem = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == dataItemId && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();
            if (formItem == null)
            {
                throw new FinxException("DataFile_NOT_FOUND", "Data File not Found");
            }
            // The documents are copied to a list first so they can be removed from the navigation
            // collection inside the loop.
            List<FR_FileInfo_SupportingDocuments> supportingDocs = formItem.FR_FileInfo_SupportingDocuments.ToList();
            for (int counter = 0; counter < supportingDocs.Count; counter++)
            {
                formItem.FR_FileInfo_SupportingDocuments.Remove(supportingDocs[counter]);
                _supportingFileRepository.DeleteCascading(supportingDocs[counter]);
            }
            // The item itself is deleted with Delete, while its documents use DeleteCascading.
            fileInfoDataFileRepository.Delete(formItem);
            await fileInfoDataFileRepository.SaveChangesAsync();
            await _supportingFileRepository.SaveChangesAsync();

            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Wraps the given bytes in a new blob entity with a fresh FileID; nothing is staged or
        /// saved here.
        /// </summary>
        private FR_FileBlob_DataFiles AddDataFileBlob(byte[] File)
        {
            /*This method will be used to instantiate DataFileBlob entity*/
            Logger.LogDebug("Entering");
            FR_FileBlob_DataFiles DataFileBlob = new FR_FileBlob_DataFiles()
            {
                FileID = Guid.NewGuid(),
                FileContent = File
            };

            Logger.LogDebug("Exiting");
            return DataFileBlob;
        }
        /// <summary>
        /// Builds a supporting-document entity for each entry in the payload's SupportingFiles
        /// array and attaches blobs only when a file dictionary is supplied.
        /// </summary>
        private List<FR_FileInfo_SupportingDocuments> SupportingFilesProcessor(FinxContext finxContext, Dictionary<string, byte[]> FileDictionary, JObject JsonObj, Guid LibraryId, Guid SolutionId)
        {
            /*This method will process supporting files entites*/
            Logger.LogDebug("Entering");
            // Documents created here take SolutionId as their StoreId, whereas
            // AddFormItemAttachments uses the item's ScriptStoreId.
            var StoreID = SolutionId;

            // SupportingFiles is required; a missing key makes the cast or ToList throw.
            IList<JToken> SupportingFile = ((IEnumerable<JToken>)JsonObj["SupportingFiles"]).ToList();
            List<FR_FileInfo_SupportingDocuments> SupportingDocsInfo = new List<FR_FileInfo_SupportingDocuments>();
            foreach (JToken File in SupportingFile)
            {
                var FileName = ((JValue)File["Title"]).Value.ToString();
                // Two entries with the same Title, compared exactly, raise
                // SupportingFile_AlreadyExists before anything is saved.
                var count = SupportingDocsInfo.Where(x => x.FileName == FileName).Count();
                if (count != 0)
                {
                    throw new FinxException("SupportingFile_AlreadyExists", "Supporting files name are duplicate");
                }
                // The payload's FileId becomes the document id, so a value that is not a GUID
                // throws here.
                Guid _SupportingDocumentId = new Guid(((JValue)File["FileId"]).ToString());
                // File bytes are looked up by the id's standard string form, and a missing key
                // throws. With no dictionary the document has no blob.
                var SupportingDocument = FileDictionary != null ? AddSupportingFileBlob(FileDictionary[_SupportingDocumentId.ToString().Trim()]) : null;

                var SupportingDoc = new FR_FileInfo_SupportingDocuments()
                {
                    TenantId = finxContext.TenantId.Value,
                    CreatedBy = finxContext.LoggedInUserId.Value,
                    CreatedDate = DateTime.UtcNow,
                    IsLatest = true,
                    Locked = false,
                    Version = 1,
                    FileName = FileName,
                    TeamspaceId = finxContext.TeamspaceId.Value,
                    SupportingDocumentID = _SupportingDocumentId,
                    StoreId = StoreID,
                    ModifiedBy = finxContext.LoggedInUserId.Value,
                    ModifiedDate = DateTime.UtcNow,
                    FR_FileBlob_SupportingDocuments = SupportingDocument
                };

                // Entities are only collected here; the caller attaches them to the item and saves
                // them.
                SupportingDocsInfo.Add(SupportingDoc);
            }

            Logger.LogDebug("Exiting");
            return SupportingDocsInfo;
        }
    }
}
