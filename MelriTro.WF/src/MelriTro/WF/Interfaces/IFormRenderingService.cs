/*
 * Covers form rendering, keyed mostly by Guids for the process definition, solution, item and
 * draft. It serves scripts and styles behind a caching flag, builds form markup, and creates,
 * updates, clones and deletes drafts and form items. It also fetches data connection rows,
 * extended controls and attachments, and validates forms. Every call except GetFormName and
 * ValidateForm is asynchronous.
 */
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared.Models;
using MelriTro.Workflow.Shared.Models.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.WF.Models;
using MelriTro.WF.Services;

namespace MelriTro.WF.Interfaces
{
	public interface IFormRenderingService
	{
		Task<ServiceResponse<WFFile>> ServeJavascripts(string procDefId, string fileName, bool shouldCache);
		Task<ServiceResponse<WFFile>> ServeStyles(string procDefId, string fileName, bool shouldCache);
		Task<ServiceResponse<WFFile>> GetWorkflowDynamicJavascript(Guid tenantId, Guid teamspaceId, Guid userId, Guid procDefId, string viewName);
		Task<ServiceResponse<FormMarkup>> GetFormMarkup(Guid solutionId, Guid procDefId, string processId, string assignmentId, string itemId, string viewName, string baseUrl);
		Task<ServiceResponse<DraftModel>> CreateDraft(Guid procDefId, FormItemCreationModel draftCreationModel);
		/// <summary>
		/// The fields that may be updated come as a plain string, separate from the update model.
		/// </summary>
		Task<ServiceResponse<FormItemResponseModel>> UpdateFormData(Guid procDefId, Guid dataItemId, FormUpdateModel draftUpdateModel, string updatableFields);
		Task<ServiceResponse<DraftModel>> DeleteDraft(Guid draftId, bool deleteData);
		Task<ServiceResponse<DraftModel>> CloneDraft(Guid draftId, Guid composerPackageId);
		Task<ServiceResponse<FormItemResponseModel>> CreateNewFormItem(Guid procDefId, string processId, string assignmentId, FormItemCreationModel itemCreationModel);
		Task<ServiceResponse<AsyncDataConnectionResponse>> GetAsyncDataConnectionData(Guid procDefId, string connectionName, AsyncDataConnectionOptionFilter[] filters, string uniqueLabel);
		/// <summary>
		/// The assignment type is passed as a byte, together with the view name, a read-only flag
		/// and the process id.
		/// </summary>
		Task<ServiceResponse<WFExtendedControls>> GetExtendedControls(Guid solutionId,Guid procDefId, Guid assignmentId,Guid dataItemId, byte assignmentType,string formView,bool isReadOnly, string processId);
		Task HandleAttachments(Guid procDefId, Guid itemId, FormAttachmentsModel formAttachmentsModel);
		/// <summary>
		/// Takes the same inputs as IFormNameControlService.GetFormName, in a different order.
		/// </summary>
		string GetFormName(XmlDocument formXml, XmlNamespaceManager nm, FormZombie fz, string procDefName);
		/// <summary>
		/// Returns an untyped object instead of a ServiceResponse.
		/// </summary>
		Task<object> GetFormItemByIdAsync(Guid ItemId);
		ServiceResponse<List<FormValidatorResult>> ValidateForm(FormValidationModel formValidationModel);
		Task<ServiceResponse<WFExtendedControls>> GetControlFromBinding(WFControlParameters controlInfo, Guid procDefId);
	}
}
