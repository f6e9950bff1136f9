/*
 * Describes the editable model of a solution: its form views and their layouts, deployment
 * profiles and variants, scripts, third-party web services, name templates and file paths, plus a
 * dirty flag and the id of the active profile. Create and delete operations have matching
 * Is...Creatable and Is...Deletable queries that return a reason through an out parameter.
 */
using System;
using System.Collections.Generic;

namespace Talberen.Solution
{
	public interface ISolutionModel
	{
		bool isDirty { get; set; }
        bool isServerFile { get; set; }

		Guid ActiveDeploymentProfileId { get; set; }
		SolutionType SolutionType { get; set; }
        string CentralFileTitle { get; set; }

		IFormModel GetForm();
		string GetJavaScript();
		void SetJavaScript(string theJavaScript);

		bool IsFormViewCreatable(string theName, out string theMessage, bool CheckForDuplicates);
		IFormViewModel CreateFormView(string theName);

		IFormViewModel GetFormViewById(Guid theFormViewId);
		void SetDefaultFormView(Guid theFormViewId);
        void SetDefaultLayoutInManifest(string strFormViewLayoutName);
		bool IsFormViewDeletable(Guid theFormViewId, out string theMessage);
		void DeleteFormView(Guid theId);
		void RenameFormView(Guid theId, string theNewName);

		/// <summary>
		/// Layouts within a view are addressed by their indexer values, and QueryFormViewLayout
		/// takes the same view GUID and indexer values.
		/// </summary>
		bool IsFormViewLayoutCreatable(Guid theFormViewId, FormViewIndexerValue[] theIndexers, out string theMessage);
		IFormViewLayoutModel CreateFormViewLayout(Guid theFormViewId, FormViewIndexerValue[] theIndexers);
		/// <summary>
		/// Overload that also takes a layout GUID alongside the view GUID and the indexer values.
		/// </summary>
		IFormViewLayoutModel CreateFormViewLayout(Guid theFormViewId, Guid theFormViewLayoutId, FormViewIndexerValue[] theIndexers);
		IFormViewLayoutModel QueryFormViewLayout(Guid theFormViewId, FormViewIndexerValue[] theIndexers);

		string GetFormViewLayoutDisplayName(Guid theFormViewId, Guid theFormViewLayoutId);
		string GetFormViewLayoutIndexerValue(Guid theFormViewId, Guid theFormViewLayoutId, Guid theIndexId);

        void SetDefaultFormViewLayout(Guid theFormViewId, Guid theFormViewLayoutId);
		bool IsFormViewLayoutDeletable(Guid theFormViewLayoutId, out string theMessage);
		void DeleteFormViewLayout(Guid theFormViewLayoutId);

		bool IsDeploymentProfileCreatable(string theName, out string theMessage);
		IDeploymentProfile CreateDeploymentProfile(string theName, string theDescription);
		IDeploymentProfile[] GetDeploymentProfiles();
		IDeploymentProfile GetDeploymentProfileById(Guid theId);
		/// <summary>
		/// Loads the profile with the given id against the supplied variant array, while committing
		/// needs only the profile id.
		/// </summary>
		void LoadDeploymentProfile(Guid theDeploymentProfileId, IDeploymentVariant[] theVariants);
		void CommitDeploymentProfile(Guid theDeploymentProfileId);
		bool IsDeploymentProfileDeletable(Guid theDeploymentProfileId, out string theMessage);
		void DeleteDeploymentProfile(Guid theDeploymentProfileId);

		IDeploymentVariant[] GetDeploymentVariants();

		string GetLaunchableFormPath(Guid theFormViewLayoutId);
		string GetLaunchableWorkflowPath();
		string GetSolutionXMLPath();
		string GetSolutionFormPath();

		void CreateInfoPathFile(string theXSNFile);

		/// <summary>
		/// Saves the solution to the file path provided
		/// </summary>
		/// <param name="theDeploymentProfileGuid">Deployment profile to save with</param>
		/// <param name="theFilename">Target solution file path</param>
		void Save(Guid theDeploymentProfileGuid, string theFilename);
		/// <summary>
		/// Each of these setters takes its variant names as a single string.
		/// </summary>
		void SetPluginVariantNames(string thePluginVariantNames);
		void SetFormControlVariantNames(string theFormControlVariantNames);
		void SetParticipantResolverVariantNames(string theParticipantResolverVariantNames);


		/// <summary>
		/// Updates the active solution file
		/// </summary>
		void Update();

		ThirdPartyWebserviceModel GetThirdPartyWebservicesModel();
		TransactionScriptModel GetTransactionScriptModel();
		QueryScriptModel GetQueryScriptModel();
        NameTemplateModel GetNameTemplateModel();
        /// <summary>
        /// Unlike the profile's Validate, this one takes no variant array; error messages come back
        /// through the out list.
        /// </summary>
        bool Validate(out List<string> pstrErrorList, bool pblnIsEnterpriseMode);

        string[] GetFormFields();

        /// <summary>
        /// Returns a bool reporting the outcome of pushing the given profile's variant values to
        /// the workflow.
        /// </summary>
        bool PushVariantValuesToWorkflow(Guid activeDeploymentProfileGuid);

        /// <summary>
        /// Handlers follow delegateRefreshSolution and receive separate workflow and site refresh
        /// flags.
        /// </summary>
        event delegateRefreshSolution SolutionFilesUpdated;
        void SyncActiveDeploymentProfile();
    }
}
