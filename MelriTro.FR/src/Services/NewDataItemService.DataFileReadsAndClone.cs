/*
 * Builds supporting-file blob entities, decides whether to queue a workflow message after a data
 * file is saved, reads data files and their supporting documents within the caller's tenant and
 * teamspace, and clones form items with their attachments. The read methods wrap their result in a
 * ServiceResponse whose status is Success or RecordNotFound, with an error code on the not-found
 * path. Cloning runs in order: CloneFormItem loads the latest source row, CreateNewFormItem builds
 * the new item from its XML and text fields, then CloneAttachments copies supporting-document
 * bytes matched against the source's attachment XML into the new item. TriggerWF awaits a pending
 * save task before it sends, so the queue message is not sent until that save has completed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;
using AutoMapper;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using RoleModel = MelriTro.SharedInfra.Models.RoleModel;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        /// <summary>
        /// Only builds the entity: the bytes are wrapped with a freshly generated FileID, and
        /// nothing here adds it to a context or saves it, so the caller must attach and persist it.
        /// </summary>
        private FR_FileBlob_SupportingDocuments AddSupportingFileBlob(byte[] File)
        {
            Logger.LogDebug("Entering");

            var FileBlob = new FR_FileBlob_SupportingDocuments
            {
                FileID = Guid.NewGuid(),
            };
            FileBlob.FileContent = File;

            Logger.LogDebug("Exiting");
            return FileBlob;

        }
        /// <summary>
        /// Returns true on every path that finishes. The saveFile task is awaited only when a
        /// message is actually sent, so on the skip paths this method does not wait for the save.
        /// </summary>
        private async Task<bool> TriggerWF(JObject JsonObj, DataFileMessageModel dataFileMsgModel, FR_FileInfo_DataFiles dataFile, Task<int> saveFile)
        {
            Logger.LogDebug("Entering");
            // A store set to NoWorkFlow skips every check and sends nothing.
            if (dataFileMsgModel.StoreWorkFlowType != SharedInfra.Constant.WorkFlowType.NoWorkFlow)
            {
                // A message is sent in two cases: no reviewer and a non-null review process that
                // is neither Review And Post value, or a reviewer and one of those two values. A
                // null DataReviewProcess never sends. For example, an empty ReviewerId with
                // "Review And Post - One Step" falls to the else branch. The Separately literal is
                // compared with the dash character as written, which is not the hyphen used in the
                // One Step literal; case is ignored but that character is not.
                if (((dataFileMsgModel.ReviewerId == null || dataFileMsgModel.ReviewerId == Guid.Empty)
                        && ((dataFile.DataReviewProcess != null && dataFile.DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                            || (dataFile.DataReviewProcess != null && !(dataFile.DataReviewProcess.Equals("Review And Post – Separately", StringComparison.InvariantCultureIgnoreCase)
                                || dataFile.DataReviewProcess.Equals("Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase)))))
                    || (dataFileMsgModel.ReviewerId != null && dataFileMsgModel.ReviewerId != Guid.Empty
                        && dataFile.DataReviewProcess != null
                        && (dataFile.DataReviewProcess.Equals("Review And Post – Separately", StringComparison.InvariantCultureIgnoreCase)
                        || dataFile.DataReviewProcess.Equals("Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase))))
                {
                    Logger.LogInformation($"Preparing queue message for triggering workflow on data file " + dataFile.Title + "");
                    // The property keys and values below make up the message the workflow queue
                    // receives, so renaming a key changes what is sent.
                    var qmsg = new QueueMessage();
                    qmsg.MessageProperties.Add("UserId", dataFileMsgModel.CreatedBy);
                    qmsg.MessageProperties.Add("TenantId", dataFileMsgModel.TenantId);
                    qmsg.MessageProperties.Add("Teamspace", dataFileMsgModel.RefId2);
                    qmsg.MessageProperties.Add("LibraryId", dataFileMsgModel.StoreId);
                    qmsg.MessageProperties.Add("DocumentId", dataFileMsgModel.DataFileID);
                    qmsg.MessageProperties.Add("MessageReqType", "NewDataFileInitiateWorkflow");
                    qmsg.MessageProperties.Add("LibraryType", dataFileMsgModel.LibraryType.ToString());
                    qmsg.MessageProperties.Add("FileName", dataFileMsgModel.FileName);
                    qmsg.MessageProperties.Add("IsEdited", dataFileMsgModel.IsEdited);
                    qmsg.MessageProperties.Add("SolutionLibraryId", dataFile.ScriptStoreId);
                    JObject workFlowParamsJSON = new JObject();
                    // The reviewer id goes into a JSON object that is serialized to a string
                    // property rather than being added as its own message property.
                    workFlowParamsJSON.Add("Reviewer_User", (JToken)dataFileMsgModel.ReviewerId);
                    qmsg.MessageProperties.Add("WorkflowParams", workFlowParamsJSON.ToString());
                    Logger.LogDebug("Setting Reviewer_User" + dataFileMsgModel.ReviewerId);
                    // For any store workflow type other than TaskDocumentReview, the process
                    // definition comes from the data file's review process. In every branch that
                    // reaches this point, DataReviewProcess is non-null.
                    if (dataFileMsgModel.StoreWorkFlowType != SharedInfra.Constant.WorkFlowType.TaskDocumentReview)
                    {
                        // These ProcDefName values are sent exactly as written, including their
                        // casing and spacing, and they differ from the strings they are compared
                        // against.
                        if (dataFile.DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                        {
                            qmsg.MessageProperties.Add("LibraryName", string.Empty);
                            qmsg.MessageProperties.Add("ProcDefName", "No Data Review Process");
                        }
                        else if (dataFile.DataReviewProcess.Equals("Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase))
                        {
                            qmsg.MessageProperties.Add("LibraryName", string.Empty);
                            qmsg.MessageProperties.Add("ProcDefName", "Review and Post - One Step");
                        }
                        else
                        {
                            // This branch also catches any other review-process text that passed
                            // the check above with no reviewer. For example, "Custom" with an
                            // empty ReviewerId is sent as "REVIEW AND POST  SEPARATELY".
                            qmsg.MessageProperties.Add("LibraryName", string.Empty);
                            qmsg.MessageProperties.Add("ProcDefName", "REVIEW AND POST  SEPARATELY");
                        }
                    }
                    else
                    {
                        // Only TaskDocumentReview stores take the library name and process
                        // definition from the message model instead of using fixed values.
                        qmsg.MessageProperties.Add("LibraryName", dataFileMsgModel.StoreName);
                        qmsg.MessageProperties.Add("ProcDefName", dataFileMsgModel.WFName);
                    }
                    // The save must finish before the message is sent. If the save task faults,
                    // the exception propagates from here and Send is never reached.
                    await saveFile;
                    sender.Send(QMS.QueueContracts.MessageType.WorkFlow, qmsg);
                    Logger.LogInformation(" Message sent to Workflow queue for data file " + dataFile.Title + "");
                }
                else
                {
                    Logger.LogInformation(" Reviewer is not available for data file " + dataFile.Title + "");
                }
            }
            Logger.LogDebug("Exiting");
            return true;
        }
         
        /// <summary>
        /// Runs synchronously despite its name. TenantId and TeamspaceId are read with .Value, so a
        /// context without them throws before the lookup runs. The lookup is keyed on tenant,
        /// teamspace, SolutionId and ItemId.
        /// </summary>
        public ServiceResponse<object> GetDataFileByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            DataFileProjectionEnt dataFileDetails = fileInfoDataFileRepository.GetDataFileById(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, SolutionId, ItemId);
            if (dataFileDetails != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = dataFileDetails;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.RecordNotFound;
                serviceResponse.AddError("DataFile_NOT_FOUND", string.Format("DataFile with TeamSpace: {0}, SolutionId: {1}, DataFileId: {2} doesn't exist", finxContext.TeamspaceId, SolutionId, ItemId));
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }


        /// <summary>
        /// Checks for a latest-version data file in this tenant, teamspace, library and store that
        /// has a linked supporting document with this id. Only after that check passes does it
        /// fetch the document.
        /// </summary>
        public async Task<ServiceResponse<object>> GetDataFileSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid DataItemId, Guid SupportingDocumentId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();

            int isDataFileSupportingFileExist = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptStoreId == LibraryId && x.StoreId == SolutionId && x.DataFileID == DataItemId && x.IsLatest == true && x.FR_FileInfo_SupportingDocuments.Where(z => z.SupportingDocumentID == SupportingDocumentId).Count() > 0).CountAsync();
            if (isDataFileSupportingFileExist > 0)
            {
                // The fetch uses the document id alone; the tenant and ownership scope comes
                // entirely from the count check above.
                object supportingFile = await fileInfoDataFileRepository.GetSolutionSupportingDocument(SupportingDocumentId);
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = supportingFile;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.RecordNotFound;
                serviceResponse.AddError("SupportingDocument_NOT_FOUND", string.Format("Supporting File with TeamSpace: {0}, FileId: {1} and SolutionId: {2} doesn't exist", finxContext.TeamspaceId, SupportingDocumentId, SolutionId));
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }
        /// <summary>
        /// Unlike the id-based overload, the existence check here has no IsLatest filter and does
        /// not require the document to be linked to the data item.
        /// </summary>
        public async Task<ServiceResponse<object>> GetDataFileSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid DataItemId, string SupportingDocumentName)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();

            // The data item is first scoped to this tenant, teamspace, library and store; the
            // document itself is then looked up by name and data item id.
            int isDataItemExist = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptStoreId == LibraryId && x.StoreId == SolutionId && x.DataFileID == DataItemId).CountAsync();
            // If the data item is missing, supportingFile is set to null, so that case ends in the
            // same RecordNotFound response as a missing document.
            object supportingFile = isDataItemExist > 0 ? await fileInfoDataFileRepository.GetSolutionSupportingDocument(SupportingDocumentName, DataItemId) : null;
            if (supportingFile == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.RecordNotFound;
                serviceResponse.AddError("SupportingDocument_NOT_FOUND", string.Format("Supporting File with TeamSpace: {0}, FileId: {1} and SolutionId: {2} doesn't exist", finxContext.TeamspaceId, SupportingDocumentName, SolutionId));
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = supportingFile;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Passes the whole list of names in one repository call, scoped by tenant and teamspace. A
        /// null result is treated as not found.
        /// </summary>
        public async Task<ServiceResponse<object>> GetDataItemSupportingDocsBytes(FinxContext finxContext, Guid DataItemId, List<string> SupportingDocumentName)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            object supportingFile = await fileInfoDataFileRepository.GetDataItemSupportingDocumentBytes(DataItemId, SupportingDocumentName, finxContext.TenantId, finxContext.TeamspaceId);
            if (supportingFile == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.RecordNotFound;
                serviceResponse.AddError("SupportingDocument_NOT_FOUND", string.Format("Supporting File with TeamSpace: {0}, FileId: {1} and SolutionId: {2} doesn't exist", finxContext.TeamspaceId, SupportingDocumentName, DataItemId));
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = supportingFile;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Always reports Success, whatever the repository returns for these ids. No tenant or
        /// teamspace filter is applied in this method.
        /// </summary>
        public async Task<ServiceResponse<object>> GetDataFileSupportingDoc(List<Guid> FileId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();

            object supportingFile = await fileInfoDataFileRepository.GetSolutionSupportingDocumentByFileId(FileId);
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = supportingFile;

            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Uses the service's own finxContext member, not a parameter. SingleOrDefaultAsync throws
        /// if more than one latest row matches, and a missing row still produces Success with a
        /// null Result.
        /// </summary>
        public async Task<ServiceResponse<object>> GetDataFileDbObject(Guid StoreId, Guid FileId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            FR_FileInfo_DataFiles Response = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId && x.DataFileID == FileId && x.IsLatest == true).SingleOrDefaultAsync();
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = Response;
            Logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// Adds an Active state filter but has no store filter, so the item is found by id anywhere
        /// in the current teamspace.
        /// </summary>
        public async Task<ServiceResponse<object>> GetFormItemDbObject(Guid DataItemId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            FR_FileInfo_DataFiles Response = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == DataItemId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = Response;
            Logger.LogDebug("Exiting");
            return serviceResponse;

        }

        /// <summary>
        /// Same query as GetFormItemDbObject, except that the teamspace comes from the argument
        /// while the tenant still comes from the service's context member.
        /// </summary>
        public async Task<ServiceResponse<object>> GetFormItemDbObjectForSpecificTeamspace(Guid DataItemId, Guid teamspaceId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            FR_FileInfo_DataFiles Response = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == teamspaceId && x.DataFileID == DataItemId && x.IsLatest && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = Response;
            Logger.LogDebug("Exiting");
            return serviceResponse;

        }

        public async Task<Guid> CloneFormItem(FinxContext finxContext, Guid dataItemId, Guid composerPackageId, string newTitle)
        {
            Logger.LogDebug("Entering");
            // This lookup takes the latest version and has no State filter.
            FR_FileInfo_DataFiles existingItem = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == dataItemId && x.IsLatest == true).SingleOrDefaultAsync();
            Logger.LogDebug("Exiting");
            // Only the library id, form XML, description and script name carry over, and the new
            // title replaces the old one. Attachments are copied in the next step.
            Guid newItemId = await CreateNewFormItem(finxContext, existingItem.ScriptStoreId, composerPackageId, newTitle, existingItem.FormXml, existingItem.Description, existingItem.ScriptName);
            // CloneAttachments queries the source again with an Active state filter. A latest
            // source that is not Active therefore passes the lookup above, but CloneAttachments
            // throws DataFile_NOT_FOUND after the new item has already been created.
            await CloneAttachments(dataItemId, newItemId);

            return newItemId;
        }

        public async Task CloneAttachments(Guid sourceItemId, Guid destinationItemId)
        {
            // Only the latest, Active version of the source is used as the attachment source.
            FR_FileInfo_DataFiles formItem = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.DataFileID == sourceItemId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();

            if (formItem == null)
            {
                throw new FinxException("DataFile_NOT_FOUND", "Data File not Found");
            }

            // Get attachment file information from the Xml
            string existingAttachmentXml = formItem.AttachmentXml;
            // An empty or null attachment XML is replaced by the default document, so the node
            // search below always has XML to parse.
            if (String.IsNullOrEmpty(existingAttachmentXml))
            {
                existingAttachmentXml = ReturnDefaultAttachmentXml();
            }
            XmlDocument attachmentXmlDoc = new XmlDocument();
            // LoadXml throws on malformed XML, and the destination item receives no attachments in
            // that case.
            attachmentXmlDoc.LoadXml(existingAttachmentXml);

            var existingAttachments = new List<FormAttachmentFile>();

            if (formItem.FR_FileInfo_SupportingDocuments != null)
            {
                foreach (var existingAttachment in formItem.FR_FileInfo_SupportingDocuments)
                {
                    XmlNode nodeToBeCloned = null;
                    // "//Attachment" matches nodes at any depth, and the first node whose Name
                    // attribute matches wins. Two documents with the same file name therefore map
                    // to the same node.
                    foreach (XmlNode attachmentNode in attachmentXmlDoc.SelectNodes("//Attachment"))
                    {
                        // A null FileName is compared as an empty string, so it matches an
                        // Attachment node whose Name attribute is empty. A node with no Name
                        // attribute yields null and matches nothing.
                        if (attachmentNode.Attributes?["Name"]?.Value == (existingAttachment.FileName ?? String.Empty))
                        {
                            nodeToBeCloned = attachmentNode;
                            break;
                        }
                    }

                    // A supporting document with no matching Attachment node is skipped, so it is
                    // not copied.
                    if (nodeToBeCloned != null)
                    {
                        var binding = String.Empty;
                        // A missing Binding attribute becomes an empty string, and the same
                        // applies to Index below.
                        var bindingAttribute = nodeToBeCloned.Attributes["Binding"];

                        if (bindingAttribute != null)
                        {
                            binding = bindingAttribute.Value;
                        }

                        var controlId = String.Empty;
                        // The node's Index attribute is carried over as the ControlId of the
                        // copied attachment.
                        var indexAttribute = nodeToBeCloned.Attributes["Index"];

                        if (indexAttribute != null)
                        {
                            controlId = indexAttribute.Value;
                        }

                        existingAttachments.Add(new FormAttachmentFile
                        {
                            Binding = binding,
                            ControlId = controlId,
                            FileData = existingAttachment.FR_FileBlob_SupportingDocuments.FileContent,
                            FileName = existingAttachment.FileName
                        });
                    }
                }

                // Called once after the loop, with the full list and an empty third list. If no
                // documents matched, it still runs with an empty list. It is not called at all
                // when the navigation collection is null.
                await AddFormItemAttachments(destinationItemId, existingAttachments, new List<string>());
            }
        }
    }
}
