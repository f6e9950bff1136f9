/*
 * Keeps an editable solution as a working folder on disk, with solution.xml, form, workflow,
 * transaction, query and wsdl subfolders, alongside an in-memory model of form views, layouts,
 * scripts, deployment profiles and deployment variants. The main constructor fills a new folder
 * from resource templates by replacing {{key}} placeholders, creates four deployment profiles and
 * writes solution.xml; a model read back by XML deserialization must get SolutionDirectory set and
 * DeserializationSetup called, because the id and signature lookup tables are private and come
 * back empty. Form edits change the form model and rewrite manifest.xsf directly through
 * XmlDocument. Update rescans variants, reconciles profile script lists and rewrites solution.xml.
 * Save copies the folder into temp, applies the chosen profile's variant values there and packs
 * the copy into a cabinet file.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;


namespace Talberen.Solution
{
	using Properties = MelriTro.Solution.Properties;

	/// <summary>
	/// These attributes tell XmlSerializer which derived types may turn up in the untyped ArrayList
	/// properties DeploymentProfiles and DeploymentVariants. XmlSerializer rejects an instance
	/// whose type is not listed, so any new executor type that can land in those lists needs its
	/// own entry here.
	/// </summary>
	[XmlInclude(typeof(DeploymentProfile))]
	[XmlInclude(typeof(DeploymentVariant))]
	[XmlInclude(typeof(DeploymentVariantExecutorWorkflowPluginImpl))]
	[XmlInclude(typeof(DeploymentVariantExecutorWorkflowSwimlaneImpl))]
	[XmlInclude(typeof(DeploymentVariantExecutorWorkflowParticipantImpl))]
	[XmlInclude(typeof(DeploymentVariantExecutorWorkflowUrlImpl))]
	[XmlInclude(typeof(DeploymentVariantExecutorWorkflowTalberenWebServiceImpl))]
	[XmlInclude(typeof(DeploymentVariantExecutorFormDataConnectionImpl))]
	[XmlInclude(typeof(DeploymentVariantExecutorXPathUpdateImpl))]
	public class SolutionModel : IDisposable, ISolutionModel
	{
		/// <summary>
		/// File names inside the form and workflow subfolders. The constructor writes each of these
		/// files once from a resource, and the path helpers and manifest code below find them by
		/// these exact names.
		/// </summary>
		public const string SOLUTION_FILENAME = "solution.xml";
		public const string WORKFLOW_FILENAME = "workflow.svp";
		public const string MANIFEST_FILENAME = "manifest.xsf";
		public const string MYSCHEMA_FILENAME = "myschema.xsd";
		public const string SCRIPT_FILENAME = "script.js";
		public const string SAMPLE_DATA_FILENAME = "sampledata.xml";
		public const string TEMPLATE_FILENAME = "template.xml";
		public const string VIEW1_FILENAME = "view1.xsl";
		/// <summary>
		/// Marker lines that SetJavaScript wraps around the user script in script.js and that
		/// CleanJavaScript strips off again when the script is read.
		/// </summary>
		public const string JAVASCRIPT_PREFIX = "==ZenteVexBeginScript==";
		public const string JAVASCRIPT_SUFFIX = "==ZenteVexEndScript==";
		/// <summary>
		/// Namespace URI given to every element CreateInfoPathView adds, so the new manifest
		/// elements share the namespace of the xsf elements the XPath queries select.
		/// </summary>
		private static string XSF_NAMESPACE = "http://schemas.microsoft.com/office/infopath/2003/solutionDefinition";

		/// <summary>
		/// Sub-models exposed through public read/write properties, so XmlSerializer writes them
		/// into solution.xml. The main constructor never assigns workflow, so it stays null there
		/// unless a caller sets Workflow.
		/// </summary>
		private SolutionVersion version;
		private FormModel form;
		private WorkflowModel workflow;
		private TransactionScriptModel transactionScripts;
		private QueryScriptModel queryScripts;
		private NameTemplateModel nameTemplates;
		private ThirdPartyWebserviceModel objWebservices;

		/// <summary>
		/// Root of the working folder. Every Get*Directory helper combines a subfolder name with
		/// it, and its property is XmlIgnore, so it must be set again after deserialization before
		/// any file method is called.
		/// </summary>
		private string solutionDirectory;
		/// <summary>
		/// Raised only by PushVariantValuesToWorkflow, with its two flags telling subscribers
		/// whether non-form variants and the workflow URL variant were applied.
		/// </summary>
		public event delegateRefreshSolution SolutionFilesUpdated;
        /// <summary>
        /// Backing field of isDirty. Editing methods set it to true, and Save is the only method
        /// shown here that sets it back to false.
        /// </summary>
        public bool _isDirty = false;
		/// <summary>
		/// The profile list is the serialized copy, and idsToDeploymentProfiles maps Id to the same
		/// objects for lookup. CreateDeploymentProfile and DeleteDeploymentProfile change both, and
		/// FastDeserializationSetup rebuilds the map from the list.
		/// </summary>
		ArrayList deploymentProfiles = new ArrayList();
		Hashtable idsToDeploymentProfiles = new Hashtable();
		/// <summary>
		/// Rebuilt from scratch on every UpdateDeploymentVariants call. The map is keyed by
		/// GetSignature, and Save uses it to find the executor behind each profile entry's
		/// signature.
		/// </summary>
		ArrayList deploymentVariants = new ArrayList();
		Hashtable signaturesToDeploymentVariants = new Hashtable();
		/// <summary>
		/// Backing field for isServerFile, which is XmlIgnore, so the flag is never written to
		/// solution.xml.
		/// </summary>
		bool _isServerFile = false;
		/// <summary>
		/// Starts as the fixed default profile id. While it still equals that id,
		/// SyncActiveDeploymentProfile and PushVariantValuesToWorkflow return without doing any
		/// work.
		/// </summary>
		Guid _activeDeploymentProfileGuid = SolutionConstants.DEFAULT_DEPLOYMENT_PROFILE_GUID;//default deployment profile
		SolutionType _solutionType;
		/// <summary>
		/// Name strings handed to the participant, plugin and form-control scanners. They stay null
		/// until their setters run, and they only take effect on the next UpdateDeploymentVariants
		/// call.
		/// </summary>
		string _pluginVariantNames = null;
		string _formControlVariantNames = null;
		string _participantResolverVariantNames = null;
		string _strCentralFileTitle = string.Empty;

		/// <summary>
		/// Parameterless constructor that XmlSerializer needs. It leaves every sub-model null and
		/// the directory unset, so a caller must set SolutionDirectory and call
		/// DeserializationSetup before using the object.
		/// </summary>
		public SolutionModel()
		{
		}

		/// <summary>
		/// Builds a brand-new solution in theSolutionDirectory. It creates the folder, writes
		/// workflow.svp and every form file from resources, builds the form model from those files,
		/// creates the default profile and three named profiles, creates the script and web-service
		/// models, and finally writes solution.xml.
		/// </summary>
		public SolutionModel(SolutionVersion theVersion, string theSolutionDirectory, Hashtable theReplacements)
		{
			// Debug.Assert only runs in debug builds. A release build carries on with null
			// arguments and fails later at the first dereference.
			Debug.Assert(theVersion != null, "Version cannot be null.");
			Debug.Assert(theSolutionDirectory != null, "Directory cannot be null.");
			Debug.Assert(theReplacements != null, "Replacement hashtable cannot be null.");

			// Read and Save Solution Directory
			SolutionDirectory = theSolutionDirectory;

			// Read and Save Solution Version
			version = theVersion;

			// Read and replace encoded values workflow.svp and save
			string theWorkflow = this.ReplaceKeys(Properties.Resources.Workflow, theReplacements);
			// GetWorkflowDirectory creates the workflow subfolder when it is missing, so this
			// write succeeds in a folder that was just created.
			File.WriteAllText(Path.Combine(GetWorkflowDirectory().FullName, WORKFLOW_FILENAME), theWorkflow);

			// One table gathers the placeholder values in stages. It holds PublishUrl and the two
			// dates for the manifest and data files, and FormViewId, Layout, locale and form
			// factor are added only later for view1.xsl, so each ReplaceKeys call sees only the
			// keys added before it.
			Hashtable theManifestHashtable = new Hashtable();

			// Replace encoded values for manifest.xsf fields and save
			string theManifestPath = new FileInfo(Path.Combine(GetFormDirectory().FullName, MANIFEST_FILENAME)).FullName;
			// PublishUrl is the absolute path of the manifest being written, so the file refers to
			// its own location.
			theManifestHashtable["PublishUrl"] = theManifestPath;
			// A single UtcNow value feeds both date formats, so HyphenDate and ColonDate name the
			// same instant.
			DateTime theDateTime = DateTime.UtcNow;
			string theHyphenDateTime = SolutionUtility.GetHyphenDateString(theDateTime);
			theManifestHashtable["HyphenDate"] = theHyphenDateTime;
			string theColonDateTime = SolutionUtility.GetColonDateString(theDateTime);
			theManifestHashtable["ColonDate"] = theColonDateTime;
			// apply replace keys to replace HyphenDate and ColonDate
			File.WriteAllText(theManifestPath, this.ReplaceKeys(Properties.Resources.Manifest, theManifestHashtable));

			// myschema.xsd, sampledata.xml and template.xml use the same placeholder table.
			// script.js is written below exactly as the resource holds it, with no replacement.
			File.WriteAllText(Path.Combine(GetFormDirectory().FullName, MYSCHEMA_FILENAME), this.ReplaceKeys(Properties.Resources.Myschema, theManifestHashtable));
			File.WriteAllText(Path.Combine(GetFormDirectory().FullName, SAMPLE_DATA_FILENAME), this.ReplaceKeys(Properties.Resources.Sampledata, theManifestHashtable));
			File.WriteAllText(Path.Combine(GetFormDirectory().FullName, TEMPLATE_FILENAME), this.ReplaceKeys(Properties.Resources.Template, theManifestHashtable));
			File.WriteAllText(Path.Combine(GetFormDirectory().FullName, SCRIPT_FILENAME), Properties.Resources.script);

			// create form model
			form = new FormModel(this.GetFormDirectory().FullName);

			// read inforpath info and save
			IFormViewModel theDefaultFormView = form.GetDefaultFormView();
			// FormModel is built from the files just written, so its default view id only exists
			// at this point. For that reason view1.xsl has to be written after the model is
			// created, not together with the other form files.
			theManifestHashtable["FormViewId"] = theDefaultFormView.Id.ToString();
			FormViewIndexerValueCollection theInitialIndexers = form.GetInitialIndexers();
			theManifestHashtable["Layout"] = theInitialIndexers.GetDisplayName();
			// The locale placeholder is filled with SolutionUtility's display text for the current
			// culture's numeric LCID, passed in as a string. The form factor placeholder is fixed
			// to Large.
			theManifestHashtable[SolutionConstants.FORM_VIEW_INDEXER_LOCALE.Name] = SolutionUtility.GetLocaleDisplayTextFromCode(System.Globalization.CultureInfo.CurrentCulture.LCID.ToString());
			theManifestHashtable[SolutionConstants.FORM_VIEW_INDEXER_FORM_FACTOR.Name] = SolutionConstants.FormFactor.Large.ToString();

			File.WriteAllText(Path.Combine(GetFormDirectory().FullName, VIEW1_FILENAME), this.ReplaceKeys(Properties.Resources.View1, theManifestHashtable));

			// create default deployment profile
			DeploymentProfile theDefaultDeploymentProfile = (DeploymentProfile)this.CreateDeploymentProfile(Properties.Resources.DefaultDeploymentProfileName, Properties.Resources.DefaultDeploymentProfileDescription);
			// CreateDeploymentProfile registered the profile under a fresh Id. Here the map entry
			// is moved to the fixed default Id while the list keeps the same object. Hashtable.Add
			// throws on a key that already exists, so the fixed Id can only be registered once per
			// instance.
			this.idsToDeploymentProfiles.Remove(theDefaultDeploymentProfile.Id);
			theDefaultDeploymentProfile.Id = SolutionConstants.DEFAULT_DEPLOYMENT_PROFILE_GUID;
			this.idsToDeploymentProfiles.Add(theDefaultDeploymentProfile.Id, theDefaultDeploymentProfile);

			// Three more profiles are created by name. Each name must pass
			// IsDeploymentProfileCreatable or CreateDeploymentProfile throws, and each call also
			// rewrites solution.xml.
			theDefaultDeploymentProfile = (DeploymentProfile)this.CreateDeploymentProfile("Development", string.Empty);
			theDefaultDeploymentProfile = (DeploymentProfile)this.CreateDeploymentProfile("Staging", string.Empty);
			theDefaultDeploymentProfile = (DeploymentProfile)this.CreateDeploymentProfile("Production", string.Empty);

			// Each script and web-service model gets its own subfolder path, and GetDirectory
			// creates that subfolder first.
			this.transactionScripts = new TransactionScriptModel(this.GetTransactionDirectory().FullName);
			this.queryScripts = new QueryScriptModel(this.GetQueryDirectory().FullName);
			this.nameTemplates = new NameTemplateModel();
			this.objWebservices = new ThirdPartyWebserviceModel(this.GetWSDLDirectory().FullName);

            // solution.xml is written last, so it captures the profiles and sub-models created
            // above.
            this.UpdateSolutionXml();
		}

        /// <summary>
        /// Rescans the variants, brings every profile's script list in line with the current
        /// transaction and query scripts, and then writes solution.xml. Writing comes last so the
        /// file holds the results of both steps.
        /// </summary>
        public void Update()
		{
			this.UpdateDeploymentVariants();
			this.UpdateDeploymentScriptMapping(); //this will update all the profiles.
			this.UpdateSolutionXml();
		}

        /// <summary>
        /// Adds one scanned variant to the new list. If the previous scan had a variant with the
        /// same signature, that older object is reused so its state carries over, and only its
        /// default value is refreshed. For example, an old variant with signature S and default "a"
        /// meets a new scan result S with default "b": the old object is kept and its DefaultValue
        /// becomes "b". Every call marks the model dirty.
        /// </summary>
        private void AddDeploymentVariant(DeploymentVariant dvNew, Hashtable theOldDeploymentVariantsHashtable)
		{
			DeploymentVariant dv = dvNew;
			// The Hashtable indexer returns null for a signature the previous scan did not have,
			// and then the newly scanned object is used as it is.
			DeploymentVariant oldVariant = (DeploymentVariant)theOldDeploymentVariantsHashtable[dvNew.GetSignature()];
			if (oldVariant != null)
			{
				dv = oldVariant;
				// Both sides are strings, so != compares their contents, not their references.
				if (dv.GetDefaultValue() != dvNew.GetDefaultValue())
				{
					dv.DefaultValue = dvNew.GetDefaultValue();
				}
			}
			// The list and the map are filled together. When two scanned variants share a
			// signature, the list holds both entries, while the map keeps only the later one
			// because this is an indexer assignment, not Add.
			deploymentVariants.Add(dv);
			signaturesToDeploymentVariants[dv.GetSignature()] = dv;
			isDirty = true;
		}

		/// <summary>
		/// The name string is only stored here. Nothing rescans until UpdateDeploymentVariants runs
		/// through Update or DeserializationSetup.
		/// </summary>
		public void SetPluginVariantNames(string thePluginVariantNames)
		{
			this._pluginVariantNames = thePluginVariantNames;
		}

		public void SetFormControlVariantNames(string theFormControlVariantNames)
		{
			this._formControlVariantNames = theFormControlVariantNames;
		}

		public void SetParticipantResolverVariantNames(string theParticipantResolverVariantNames)
		{
			this._participantResolverVariantNames = theParticipantResolverVariantNames;
		}

		/// <summary>
		/// Replaces the whole variant list with a fresh scan of the model. Variants whose signature
		/// the scan no longer produces are dropped, and those it still produces keep their old
		/// objects through AddDeploymentVariant.
		/// </summary>
		private void UpdateDeploymentVariants()
		{
			// Seven scanners run in this fixed order, and that order sets the order of
			// DeploymentVariants. Three of them receive the name strings set through the
			// Set*VariantNames methods.
			IDeploymentVariantScanner[] theScanners = new IDeploymentVariantScanner[] { new DeploymentVariantScannerWorkflowUrlImpl(), new DeploymentVariantScannerWorkflowTalberenWebServiceImpl(), new DeploymentVariantScannerWorkflowSwimlaneImpl(), new DeploymentVariantScannerWorkflowParticipantImpl(this._participantResolverVariantNames), new DeploymentVariantScannerWorkflowPluginImpl(this._pluginVariantNames), new DeploymentVariantScannerFormControlsImpl(this._formControlVariantNames), new DeploymentVariantScannerFormDataConnectionImpl() };

			// The old map is kept before the fields are replaced, because it is the only way
			// AddDeploymentVariant can match new results to existing objects.
			Hashtable theOldDeploymentVariantsHashtable = this.signaturesToDeploymentVariants;

			this.deploymentVariants = new ArrayList();
			this.signaturesToDeploymentVariants = new Hashtable();

			ArrayList theTempDeploymentVariants = new ArrayList();

			foreach (IDeploymentVariantScanner theScanner in theScanners)
			{
				// Every scanner appends to one shared temporary list and is passed this model to
				// inspect.
				theScanner.Scan(this, theTempDeploymentVariants);
			}

			foreach (IDeploymentVariant theVariant in theTempDeploymentVariants)
			{
				this.AddDeploymentVariant((DeploymentVariant)theVariant, theOldDeploymentVariantsHashtable);
			}
		}
		/// <summary>
		/// Gives each profile one DeploymentProfileScript per transaction script name and per query
		/// script name, then removes entries whose name matches neither kind. For example, with
		/// transaction script A, query script B and a profile holding A and C, the profile ends up
		/// with A, plus B added with source Query, and without C. Matching is by name only, so a
		/// query script that shares a transaction script's name gets no entry of its own.
		/// </summary>
		private void UpdateDeploymentScriptMapping()
		{
			//Update each profiles transaction collections against current script name list
			foreach (TransactionScript theScript in TransactionScripts.TransactionScripts)
			{
				foreach (DeploymentProfile objDeploymentprofile in DeploymentProfiles)
				{
					if (!objDeploymentprofile.IsScriptExist(theScript.ScriptName))
					{
						DeploymentProfileScript theNew = new DeploymentProfileScript(theScript.ScriptName, DeploymentVariantSource.Transaction);
						objDeploymentprofile.ScriptCollections.Add(theNew);
					}
				}
			}

			//Update each profiles query collections against current script name list
			foreach (QueryScript theScript in QueryScripts.QueryScripts)
			{
				foreach (DeploymentProfile objDeploymentprofile in DeploymentProfiles)
				{
					if (!objDeploymentprofile.IsScriptExist(theScript.ScriptName))
					{
						DeploymentProfileScript theNew = new DeploymentProfileScript(theScript.ScriptName, DeploymentVariantSource.Query);
						objDeploymentprofile.ScriptCollections.Add(theNew);
					}
				}
			}

			//Remove obselete from each profile collection
			foreach (DeploymentProfile objDeploymentprofile in DeploymentProfiles)
			{
				foreach (DeploymentProfileScript objProfileScript in objDeploymentprofile.GetScripts())
				{
					if (transactionScripts.GetScriptByName(objProfileScript.ScriptName) == null && QueryScripts.GetScriptByName(objProfileScript.ScriptName) == null)
					{
						objDeploymentprofile.ScriptCollections.Remove(objProfileScript);
					}
				}
			}
		}
		/// <summary>
		/// Serializes the whole model into solution.xml in the working folder. Save packs this file
		/// from disk instead of serializing again, so only edits followed by a call to this method,
		/// or by Update, reach the package.
		/// </summary>
		private void UpdateSolutionXml()
		{
			string theXml = SolutionUtility.Serialize(typeof(SolutionModel), this);
			File.WriteAllText(Path.Combine(this.solutionDirectory, SOLUTION_FILENAME), theXml);
		}

		/// <summary>
		/// Replaces each key K with its value wherever "{{K}}" appears. For example, "{{Layout}}
		/// view" with Layout set to "Large" becomes "Large view". Placeholders with no matching key
		/// stay unchanged. Hashtable order is not fixed, so a value that itself contains another
		/// placeholder may or may not be replaced further.
		/// </summary>
		private string ReplaceKeys(string theOriginal, Hashtable theReplacements)
		{
			string theResult = theOriginal;

			foreach (string theKey in theReplacements.Keys)
			{
				theResult = theResult.Replace("{{" + theKey + "}}", (string)theReplacements[theKey]);
			}
			return theResult;
		}

		/// <summary>
		/// Resets every entry of the active profile to its variant's current default value. It
		/// first runs Update so that variants and defaults are fresh, and runs Update again only if
		/// some entry actually changed, which rewrites solution.xml. For example, an entry holding
		/// "x" for a variant whose default is now "y" is set to "y". Nothing happens while the
		/// default profile is active.
		/// </summary>
		public void SyncActiveDeploymentProfile()
		{
			if (ActiveDeploymentProfileId != SolutionConstants.DEFAULT_DEPLOYMENT_PROFILE_GUID)
			{
				this.Update();

				DeploymentProfile theActiveProfile = (DeploymentProfile)this.GetDeploymentProfileById(ActiveDeploymentProfileId);
				bool theDirty = false;

				Debug.Assert(theActiveProfile != null);

				foreach (DeploymentVariant theVariant in this.GetDeploymentVariants())
				{
					// GetEntry returns null for a variant the profile has no entry for, and such
					// variants are skipped.
					DeploymentProfileEntry theEntry = (DeploymentProfileEntry)theActiveProfile.GetEntry(theVariant);
					if (theEntry != null)
					{
						string theCurrent = theEntry.GetValue();
						string theDefault = theVariant.GetDefaultValue();
						if (!theCurrent.Equals(theDefault))
						{
							theDirty = true;
							theEntry.Value = theDefault;
						}
					}
				}
				if (theDirty)
				{
					this.Update();
				}
			}
		}

		#region Properties
		[Browsable(false)]
		[XmlIgnore]
		public string SolutionDirectory
		{
			get
			{
				return this.solutionDirectory;
			}
			// Setting the directory also creates it, so later file writes never fail because the
			// root folder is missing.
			set
			{
				this.solutionDirectory = value;
				DirectoryInfo theDirectory = new DirectoryInfo(this.solutionDirectory);
				if (!theDirectory.Exists)
				{
					theDirectory.Create();
				}
			}
		}
		/// <summary>
		/// Browsable(false) hides these properties from a property grid. Without XmlIgnore they are
		/// still serialized into solution.xml.
		/// </summary>
		[Browsable(false)]
		public SolutionVersion Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}
		[Browsable(false)]
		public FormModel Form
		{
			get
			{
				return form;
			}
			set
			{
				this.form = value;
			}
		}

        [Browsable(false)]
		public WorkflowModel Workflow
		{
			get
			{
				return workflow;
			}
			set
			{
				workflow = value;
			}
		}

        [Browsable(false)]
		public TransactionScriptModel TransactionScripts
		{
			get
			{
				return transactionScripts;
			}
			set
			{
				transactionScripts = value;
			}
		}

        [Browsable(false)]
		public QueryScriptModel QueryScripts
		{
			get
			{
				return queryScripts;
			}
			set
			{
				queryScripts = value;
			}
		}

		[Browsable(false)]
        public NameTemplateModel NameTemplates
		{
			get
			{
				return nameTemplates;
			}
			set
			{
				nameTemplates = value;
			}
		}

		[Browsable(false)]
		public ThirdPartyWebserviceModel Webservices
		{
			get
			{
				return objWebservices;
			}
			set
			{
				objWebservices = value;
			}
		}


		/// <summary>
		/// Plain string property. It has no XmlIgnore, so its value is written to solution.xml.
		/// </summary>
		public string CentralFileTitle
		{
			get { return _strCentralFileTitle; }
			set { _strCentralFileTitle = value; }
		}

		/// <summary>
		/// Reads script.js and returns only the text between the markers, trimmed, so callers never
		/// see the marker lines.
		/// </summary>
		public string GetJavaScript()
		{
			return this.CleanJavaScript(File.ReadAllText(Path.Combine(GetFormDirectory().FullName, SCRIPT_FILENAME)), false);
		}
		/// <summary>
		/// Wraps the script in the markers before writing it. Any markers already in the input are
		/// stripped first, so saving text that was already wrapped does not add a second pair.
		/// </summary>
		public void SetJavaScript(string theJavaScript)
		{
			File.WriteAllText(Path.Combine(GetFormDirectory().FullName, SCRIPT_FILENAME), this.CleanJavaScript(theJavaScript, true));
		}
		/// <summary>
		/// Takes the text after the last begin marker, then cuts it at the first end marker that
		/// follows. For example, "x ==Begin== code ==End== y" becomes "code" after trimming. With
		/// Encapulate set, the result is the prefix, two CRLFs, the code, two CRLFs and the suffix.
		/// Text with no markers is only trimmed.
		/// </summary>
		private string CleanJavaScript(string theJavaScript, bool Encapulate)
		{
			int theIndex = theJavaScript.LastIndexOf(JAVASCRIPT_PREFIX);
			if (theIndex >= 0)
			{
				theJavaScript = theJavaScript.Substring(theIndex + JAVASCRIPT_PREFIX.Length);
			}

			theIndex = theJavaScript.IndexOf(JAVASCRIPT_SUFFIX);
			if (theIndex >= 0)
			{
				theJavaScript = theJavaScript.Substring(0, theIndex);
			}

			theJavaScript = theJavaScript.Trim();

			if (Encapulate)
			{
				theJavaScript = JAVASCRIPT_PREFIX + "\r\n\r\n" + theJavaScript + "\r\n\r\n" + JAVASCRIPT_SUFFIX;
			}

			return theJavaScript;
		}
        [Browsable(false)]
		public ArrayList DeploymentProfiles
		{
			get
			{
				return this.deploymentProfiles;
			}
			set
			{
				this.deploymentProfiles = value;
			}
		}

        [Browsable(false)]
		public ArrayList DeploymentVariants
		{
			get
			{
				return this.deploymentVariants;
			}
			set
			{
				this.deploymentVariants = value;
			}
		}
		#endregion


		/// <summary>
		/// Serializes the model to any path through SolutionUtility.WriteFile. Unlike
		/// UpdateSolutionXml, it does not write to the working folder's solution.xml.
		/// </summary>
		public void Write(string thePath)
		{
			string theXml = SolutionUtility.Serialize(typeof(SolutionModel), this);
			SolutionUtility.WriteFile(thePath, theXml);
		}


		/// <summary>
		/// Returns a subfolder of the working folder and creates it first when missing. As a
		/// result, even plain path getters such as GetSolutionFormPath create folders as a side
		/// effect.
		/// </summary>
		private DirectoryInfo GetDirectory(string theSub)
		{
			DirectoryInfo theResult = new DirectoryInfo(Path.Combine(this.solutionDirectory, theSub));
			if (!theResult.Exists)
			{
				theResult.Create();
			}
			return theResult;
		}
		private DirectoryInfo GetFormDirectory()
		{
			return GetDirectory("form");
		}
		private DirectoryInfo GetWorkflowDirectory()
		{
			return GetDirectory("workflow");
		}
		private DirectoryInfo GetTransactionDirectory()
		{
			return GetDirectory("transaction");
		}
		private DirectoryInfo GetQueryDirectory()
		{
			return GetDirectory("query");
		}
		private DirectoryInfo GetWSDLDirectory()
		{
			return GetDirectory("wsdl");
		}

		/// <summary>
		/// Builds FileInfo objects without checking that the file exists. Only the containing
		/// folder is created, by GetDirectory.
		/// </summary>
		internal FileInfo GetWorkflowPath()
		{
			return new FileInfo(Path.Combine(this.GetWorkflowDirectory().FullName, WORKFLOW_FILENAME));
		}

		internal FileInfo GetManifestPath()
		{
			return new FileInfo(Path.Combine(this.GetFormDirectory().FullName, MANIFEST_FILENAME));
		}

		internal FileInfo GetFormViewLayoutXslPath(string theFilename)
		{
			return new FileInfo(Path.Combine(this.GetFormDirectory().FullName, theFilename));
		}

		private DirectoryInfo GetCompleteDirectory()
		{
			return GetDirectory("complete");
		}

		private DirectoryInfo GetExpandedDirectory()
		{
			return GetDirectory("expanded");
		}

		/// <summary>
		/// The temp subfolder is where Save builds its copy. The temp path helpers below mirror
		/// that copy's workflow and form layout, so the paths they return point into the copy while
		/// Save runs.
		/// </summary>
		private DirectoryInfo GetTempDirectory()
		{
			return GetDirectory("temp");
		}

		internal FileInfo GetTempWorkflowPath()
		{
			return new FileInfo(Path.Combine(Path.Combine(this.GetTempDirectory().FullName, "workflow"), WORKFLOW_FILENAME));
		}

		internal FileInfo GetTempFormManifestPath()
		{
			return new FileInfo(Path.Combine(Path.Combine(this.GetTempDirectory().FullName, "form"), MANIFEST_FILENAME));
		}

		internal FileInfo GetTempFormViewLayoutXslPath(string theFilename)
		{
			return new FileInfo(Path.Combine(Path.Combine(this.GetTempDirectory().FullName, "form"), theFilename));
		}



		/// <summary>
		/// Deletes the entire working folder recursively, including any work not yet packed by
		/// Save, so it should be called only when the working copy can be discarded.
		/// </summary>
		public void Dispose()
		{
			DirectoryInfo theDir = new DirectoryInfo(this.solutionDirectory);
			if (theDir.Exists)
			{
				theDir.Delete(true);
			}
		}

		#region Form Views and Layouts
		/// <summary>
		/// Shared core of both layout-creation overloads. It rejects an indexer signature the view
		/// already has, then derives names. With view "Main" and signature S, the manifest view
		/// name is "Main_S", the caption is "Main, " plus the display name, and the file is the hex
		/// signature of the view id in 32-digit "N" form followed by S, plus ".xsl". It writes the
		/// XSL and manifest entries, adds the layout to the view, and then writes solution.xml.
		/// </summary>
		private IFormViewLayoutModel InternalCreateFormViewLayout(Guid theFormViewId, FormViewIndexerValue[] theIndexers, string theContents)
		{
			string theMessage = null;
			if (!IsFormViewLayoutCreatable(theFormViewId, theIndexers, out theMessage))
			{
				throw new Exception(theMessage);
			}

			// read all the necessary stuff
			FormViewModel theParentFormView = (FormViewModel)this.form.GetFormViewById(theFormViewId);
			Debug.Assert(theParentFormView != null);

			// create the new model
			FormViewIndexerValueCollection theIndexerCollection = new FormViewIndexerValueCollection(theIndexers);
			string theIndexerValueSignature = theIndexerCollection.GetSignature();
			string theInfoPathName = theParentFormView.Name;
			string theInternalInfoPathName = theInfoPathName + "_" + theIndexerValueSignature;
			string theInfoPathCaption = theInfoPathName + ", " + theIndexerCollection.GetDisplayName();
			string theLayoutHexSignature = SolutionUtility.GetHexSignature(theFormViewId.ToString("N") + theIndexerValueSignature);
			string theLayoutFilename = theLayoutHexSignature + ".xsl";

			// The file and manifest entries are written before the layout is added to the model,
			// so a failure while writing leaves the model unchanged.
			this.CreateInfoPathView(theContents, theLayoutFilename, theInternalInfoPathName, theInfoPathCaption);

			FormViewLayoutModel theNewFormViewLayoutModel = new FormViewLayoutModel(theLayoutFilename);
			theParentFormView.AddLayout(theIndexerCollection, theNewFormViewLayoutModel);

			// finilize the model
			this.UpdateSolutionXml();

			return theNewFormViewLayoutModel;
		}
		/// <summary>
		/// Creates a layout by copying the XSL text of an existing layout. The duplicate check runs
		/// first, so a rejected signature throws before the base file is read.
		/// </summary>
		public IFormViewLayoutModel CreateFormViewLayout(Guid theFormViewId, Guid theFormViewLayoutId, FormViewIndexerValue[] theIndexers)
		{
			IFormViewLayoutModel theNewFormViewLayoutModel = null;

			// Must have a valid formview/indexer
			string theMessage = null;
			if (!IsFormViewLayoutCreatable(theFormViewId, theIndexers, out theMessage))
			{
				throw new Exception(theMessage);
			}

			// read all the necessary stuff
			FormViewModel theParentFormView = (FormViewModel)this.form.GetFormViewById(theFormViewId);
			Debug.Assert(theParentFormView != null);

			IFormViewLayoutModel theBaseFormViewLayout = this.form.FormViews.GetFormViewLayoutById(theFormViewLayoutId);
			Debug.Assert(theBaseFormViewLayout != null);
			// InfoPathName holds the layout's file name inside the form folder, so it is combined
			// with that folder to read the base XSL.
			string theBaseLayoutFilename = Path.Combine(this.GetFormDirectory().FullName, theBaseFormViewLayout.InfoPathName);

			// clone from source
			string theContents = File.ReadAllText(theBaseLayoutFilename);

			// finish processing with the base content
			theNewFormViewLayoutModel = this.InternalCreateFormViewLayout(theFormViewId, theIndexers, theContents);

			this.isDirty = true;
			return theNewFormViewLayoutModel;
		}

		/// <summary>
		/// Creates a layout from the blank view resource, with its FormViewId and Layout
		/// placeholders filled from the arguments.
		/// </summary>
		public IFormViewLayoutModel CreateFormViewLayout(Guid theFormViewId, FormViewIndexerValue[] theIndexers)
		{
			Hashtable theManifestHashtable = new Hashtable();

			// read all the necessary stuff
			theManifestHashtable["FormViewId"] = theFormViewId.ToString();
			FormViewIndexerValueCollection theIndexerCollection = new FormViewIndexerValueCollection(theIndexers);
			theManifestHashtable["Layout"] = theIndexerCollection.GetDisplayName();

			// finish processing with the base content
			IFormViewLayoutModel theNewFormViewLayoutModel = this.InternalCreateFormViewLayout(theFormViewId, theIndexers, this.ReplaceKeys(Properties.Resources.BlankView, theManifestHashtable));

			this.isDirty = true;
			return theNewFormViewLayoutModel;
		}

		/// <summary>
		/// Only the current default form view is refused, and the resource message says why. Any
		/// other id passes, even one that matches no view.
		/// </summary>
		public bool IsFormViewDeletable(Guid theId, out string theMessage)
		{
			bool theResult = true;
			theMessage = null;
			if (theId == this.form.DefaultFormViewId)
			{
				theResult = false;
				theMessage = Properties.Resources.DefaultViewCannotBeDeleted;
			}

			return theResult;
		}
		/// <summary>
		/// Deletes a non-default view. Each layout's XSL file and manifest entries are removed
		/// before the layout leaves the view model, and then the view itself is removed and
		/// solution.xml is written.
		/// </summary>
		public void DeleteFormView(Guid theId)
		{
			string theMessage = null;
			if (!IsFormViewDeletable(theId, out theMessage))
			{
				throw new Exception(theMessage);
			}

			FormViewModel theView = (FormViewModel)this.form.GetFormViewById(theId);
			Debug.Assert(theView != null);

			// remove default
			theView.DefaultFormViewLayoutId = System.Guid.Empty;

			IFormViewLayoutModel[] theLayouts = theView.GetLayouts();

			foreach (IFormViewLayoutModel theLayout in theLayouts)
			{
				this.DeleteInfoPathView(theLayout.InfoPathName);

				theView.DeleteFormViewLayout(theLayout.Id);
			}

			this.form.DeleteFormView(theId);
			this.UpdateSolutionXml();
			this.isDirty = true;
		}

		/// <summary>
		/// Renames a view and updates the manifest name and caption of each of its layouts. XSL
		/// file names come from hex signatures, so no file on disk is renamed. For example,
		/// renaming "Main" to "Order" turns manifest view "Main_S" into "Order_S" with caption
		/// "Order, " plus the display name. The manifest default is moved only for the default
		/// layout of the default view.
		/// </summary>
		public void RenameFormView(Guid theId, string theNewName)
		{
			bool theIsDefaultForm = ((FormViewModel)this.form.GetDefaultFormView()).Id.Equals(theId);
			bool theIsDefaultLayout = false;

			FormViewModel theView = (FormViewModel)this.form.GetFormViewById(theId);

			string theOldPrefix = theView.Name;
			string theNewPrefix = theNewName;

			string theOldInfoPathName = theOldPrefix;
			string theOldInfoPathCaption = null;
			string theNewInfoPathName = theNewPrefix;

			theView.Name = theNewName;

			IFormViewLayoutModel[] theLayouts = theView.GetLayouts();

			foreach (IFormViewLayoutModel theLayout in theLayouts)
			{
				FormViewIndexerValueCollection theCollection = theView.Layouts.GetFormViewIndexerValueCollection((FormViewLayoutModel)theLayout);
				string theIndexerValues = theCollection.GetDisplayName();
				theOldInfoPathCaption = theNewPrefix + ", " + theIndexerValues;

				theIsDefaultLayout = false;
				if (theIsDefaultForm)
				{
					if (theView.GetDefaultLayout().Id.Equals(theLayout.Id))
					{
						theIsDefaultLayout = true;
					}
				}

				// The first layout, stored in view1.xsl, is named in the manifest by the bare view
				// name. Every other layout gets "_" plus its indexer signature, matching the names
				// InternalCreateFormViewLayout produces.
				if (!theLayout.InfoPathName.Equals(VIEW1_FILENAME))
				{
					string theSignature = theCollection.GetSignature();
					theOldInfoPathName = theOldPrefix + "_" + theSignature;
					theNewInfoPathName = theNewPrefix + "_" + theSignature;
				}
				else
				{
					theOldInfoPathName = theOldPrefix;
					theNewInfoPathName = theNewPrefix;
				}

				this.RenameInfoPathView(theOldInfoPathName, theNewInfoPathName, theOldInfoPathCaption, theIsDefaultLayout);
			}

			this.isDirty = true;
		}
		/// <summary>
		/// Refuses the layout that is its own view's default. Deleting a non-default view's layouts
		/// directly is allowed.
		/// </summary>
		public bool IsFormViewLayoutDeletable(Guid theFormViewLayoutId, out string theMessage)
		{
			bool theResult = true;
			theMessage = null;

			FormViewModel theFormView = this.form.FormViews.GetFormViewModelByLayoutId(theFormViewLayoutId);
			Debug.Assert(theFormView != null);

			if (theFormViewLayoutId == theFormView.DefaultFormViewLayoutId)
			{
				theResult = false;
				theMessage = Properties.Resources.DefaultViewLayoutCannotBeDeleted;
			}

			return theResult;
		}
		/// <summary>
		/// Removes the layout's XSL file and manifest entries, then drops it from its view and
		/// writes solution.xml.
		/// </summary>
		public void DeleteFormViewLayout(Guid theFormViewLayoutId)
		{
			string theMessage = null;
			if (!IsFormViewLayoutDeletable(theFormViewLayoutId, out theMessage))
			{
				throw new Exception(theMessage);
			}

			FormViewModel theFormView = this.form.FormViews.GetFormViewModelByLayoutId(theFormViewLayoutId);
			Debug.Assert(theFormView != null);

			FormViewLayoutModel theLayout = (FormViewLayoutModel)theFormView.GetFormViewLayoutById(theFormViewLayoutId);
			Debug.Assert(theLayout != null);

			this.DeleteInfoPathView(theLayout.InfoPathName);
			theFormView.DeleteFormViewLayout(theFormViewLayoutId);
			this.UpdateSolutionXml();
			this.isDirty = true;
		}
		/// <summary>
		/// Returns the manifest path to open. For a non-empty layout id, it first records that
		/// layout's file name as lastOpenView under the design-mode solutionProperties node,
		/// creating the attribute if needed, so opening the manifest lands on that layout. If the
		/// node is missing, the manifest is left untouched.
		/// </summary>
		public string GetLaunchableFormPath(Guid theFormViewLayoutId)
		{
			string theSolutionManifestPath = Path.Combine(this.GetFormDirectory().FullName, MANIFEST_FILENAME);

			if (theFormViewLayoutId != System.Guid.Empty)
			{
				XmlDocument theManifestDocument = new XmlDocument();
				theManifestDocument.Load(theSolutionManifestPath);
				XmlNamespaceManager theManifestNamespaceManager = SolutionUtility.LoadXmlNamespace(theManifestDocument);
				XmlNode theManifestRootView = theManifestDocument.SelectSingleNode("/xsf:xDocumentClass/xsf:applicationParameters[@application='InfoPath Design Mode']/xsf:solutionProperties", theManifestNamespaceManager);
				if (theManifestRootView != null)
				{
					FormViewLayoutModel theModel = form.FormViews.GetFormViewLayoutById(theFormViewLayoutId);
					Debug.Assert(theModel != null);

					if (theManifestRootView.Attributes["lastOpenView"] == null)
					{
						XmlAttribute theNewNameAttribute = theManifestDocument.CreateAttribute("lastOpenView");
						theManifestRootView.Attributes.Append(theNewNameAttribute);
					}
					theManifestRootView.Attributes["lastOpenView"].Value = theModel.InfoPathName;

					string theCorrectedText = SolutionUtility.GetString(theManifestDocument, false);
					File.WriteAllText(theSolutionManifestPath, theCorrectedText);
				}
			}

			return theSolutionManifestPath;
		}
		/// <summary>
		/// Packs the form folder into one cabinet file. A DDF file is written to a unique temp
		/// folder, the platform tool MAKECAB.EXE runs there with no window, and this thread blocks
		/// until it exits. The output is moved to theXSNFile and the temp folder is deleted.
		/// </summary>
		public void CreateInfoPathFile(string theXSNFile)
		{
			string theTempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string theFilename = Path.GetFileName(theXSNFile);
			string theDDFFile = SolutionUtility.MakeDDFFile(theTempPath, GetFormDirectory().FullName, theFilename);

			Process theProcess = new Process();
			theProcess.StartInfo = new ProcessStartInfo("MAKECAB.EXE", "/F \"" + theDDFFile + "\"");
			theProcess.StartInfo.CreateNoWindow = true;
			theProcess.StartInfo.UseShellExecute = false;
			theProcess.StartInfo.WorkingDirectory = theTempPath;
			theProcess.Start();
			theProcess.WaitForExit();

			// move xsn to repo
			string theResultFilename = theTempPath + "/" + theFilename;

			// File.Move throws when the target file already exists, so callers must remove an old
			// file at theXSNFile first.
			File.Move(theResultFilename, theXSNFile);
			Directory.Delete(theTempPath, true);
		}


		public string GetSolutionXMLPath()
		{
			return Path.Combine(this.solutionDirectory, SOLUTION_FILENAME);
		}

		public string GetSolutionFormPath()
		{
			return this.GetFormDirectory().FullName;
		}
		public string GetLaunchableWorkflowPath()
		{
			return Path.Combine(this.GetWorkflowDirectory().FullName, WORKFLOW_FILENAME);
		}
		public IFormModel GetForm()
		{
			return this.form;
		}
		/// <summary>
		/// Creates the view through the form model, then writes solution.xml and marks the model
		/// dirty.
		/// </summary>
		public IFormViewModel CreateFormView(string theName)
		{
			IFormViewModel theResult = this.form.CreateFormView(theName);
			this.UpdateSolutionXml();
			this.isDirty = true;
			return theResult;
		}
		#endregion

		#region IFormModel Members


		public IFormViewLayoutModel AddDefinition(FormViewIndexerValueCollection theIndexers)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		#region IFormModel Members


		public bool IsFormViewCreatable(string theName, out string theMessage, bool CheckForDuplicates)
		{
			return this.form.IsFormViewCreatable(theName, out theMessage, CheckForDuplicates);
		}
		#endregion

		#region Fast-Deserialization
		/// <summary>
		/// Rebuilds the state XmlSerializer cannot restore. The form sets itself up, and the
		/// private Id map is refilled from the serialized profile list. All profiles are registered
		/// in the map before any profile's own DeserializationSetup runs. Variants are not
		/// rescanned here.
		/// </summary>
		internal void FastDeserializationSetup()
		{
			form.DeserializationSetup();

			foreach (IDeploymentProfile theProfile in deploymentProfiles)
			{
				idsToDeploymentProfiles[theProfile.Id] = theProfile;
			}

			foreach (DeploymentProfile theProfile in deploymentProfiles)
			{
				theProfile.DeserializationSetup();
			}
		}
		#endregion

		#region Deserialization
		/// <summary>
		/// Full setup after loading: the fast setup first, then a variant rescan, so the scanners
		/// see a model whose form and profiles are already set up.
		/// </summary>
		internal void DeserializationSetup()
		{
			this.FastDeserializationSetup();
			this.UpdateDeploymentVariants();
		}
		#endregion

		#region InfoPath
		/// <summary>
		/// Removes one layout file and every manifest reference to it. The xsf:file entry goes, and
		/// the view whose mainpane uses the file is removed. If the views default pointed at that
		/// view, the default is moved to the view holding the default form view's default layout. A
		/// lastOpenView naming the file is also dropped. Any lookup that finds nothing is skipped.
		/// </summary>
		private void DeleteInfoPathView(string theFilename)
		{
			string theFormPath = this.GetFormDirectory().FullName;

			File.Delete(Path.Combine(theFormPath, theFilename));

			string theSolutionManifestPath = Path.Combine(theFormPath, MANIFEST_FILENAME);

			XmlDocument theManifestDocument = new XmlDocument();
			theManifestDocument.Load(theSolutionManifestPath);
			XmlNamespaceManager theManifestNamespaceManager = SolutionUtility.LoadXmlNamespace(theManifestDocument);
			// The file name is placed directly inside a quoted XPath literal, so names are
			// expected to be plain file names with no quote characters.
			XmlNode theManifestFilePath = theManifestDocument.SelectSingleNode("//xsf:file[@name='" + theFilename + "']", theManifestNamespaceManager);
			if (theManifestFilePath != null)
			{
				theManifestFilePath.ParentNode.RemoveChild(theManifestFilePath);
			}

			XmlNode theManifestViewNode = theManifestDocument.SelectSingleNode("//xsf:mainpane[@transform='" + theFilename + "']", theManifestNamespaceManager);
			if (theManifestViewNode != null)
			{
				XmlNode theManifestViewParentNode = theManifestViewNode.ParentNode;
				theManifestViewParentNode.RemoveChild(theManifestViewNode);

				string theViewFilename = theManifestViewParentNode.Attributes["name"].Value.ToString();

				// Callers never delete the default form view or any view's default layout, so the
				// replacement default found below is never the view being removed here.
				XmlNode theManifestViewRootNode = theManifestDocument.SelectSingleNode("//xsf:views[@default='" + theViewFilename + "']", theManifestNamespaceManager);

				if (theManifestViewRootNode != null)
				{
					FormModel theFormModel = this.form;

					IFormViewModel theViewModel = this.form.GetDefaultFormView();

					IFormViewLayoutModel theLayoutModel = theViewModel.GetDefaultLayout();

					XmlNode theDefaultViewNode = theManifestDocument.SelectSingleNode("//xsf:mainpane[@transform='" + theLayoutModel.InfoPathName + "']", theManifestNamespaceManager);
					if (theDefaultViewNode != null)
					{
						theManifestViewNode = theDefaultViewNode.ParentNode;
						string theDefaultViewFilename = theManifestViewNode.Attributes["name"].Value.ToString();

						theManifestViewRootNode.Attributes["default"].Value = theDefaultViewFilename;
					}
				}

				// The view element is removed only after the default has been moved, because the
				// lookup above still needs the manifest as it was.
				theManifestViewParentNode.ParentNode.RemoveChild(theManifestViewParentNode);
			}

			// If the deleted file was the last view opened in design mode, the attribute is
			// removed so it no longer names a missing view.
			XmlNode theManifestRootView = theManifestDocument.SelectSingleNode("//xsf:solutionProperties[@lastOpenView='" + theFilename + "']", theManifestNamespaceManager);
			if (theManifestRootView != null)
			{
				XmlAttribute theLastOpenViewAttribute = theManifestRootView.Attributes["lastOpenView"];
				theManifestRootView.Attributes.Remove(theLastOpenViewAttribute);
			}

			string theCorrectedText = SolutionUtility.GetString(theManifestDocument, false);
			File.WriteAllText(theSolutionManifestPath, theCorrectedText);
		}

		/// <summary>
		/// Writes the XSL, then appends an xsf:view (name, caption) holding an xsf:mainpane whose
		/// transform is the file under xsf:views. It also appends an xsf:file with three
		/// fileProperties entries under xsf:files: lang set to the current LCID, plus mode and
		/// componentId. The manifest must already contain the xsf:views and xsf:files elements.
		/// </summary>
		private void CreateInfoPathView(string theXslContents, string theFilename, string theName, string theCaption)
		{
			string theFormPath = this.GetFormDirectory().FullName;

			// write the xsl
			File.WriteAllText(Path.Combine(theFormPath, theFilename), theXslContents);

			// now augment the manifest
			string theSolutionManifestPath = Path.Combine(theFormPath, MANIFEST_FILENAME);

			XmlDocument theManifestDocument = new XmlDocument();
			theManifestDocument.Load(theSolutionManifestPath);
			XmlNamespaceManager theManifestNamespaceManager = SolutionUtility.LoadXmlNamespace(theManifestDocument);

			// <xsf:views>
			XmlNode theViewRoot = theManifestDocument.SelectSingleNode("//xsf:views", theManifestNamespaceManager);

			// create and populate view
			XmlNode theView = theManifestDocument.CreateElement("xsf:view", XSF_NAMESPACE);
			XmlAttribute theNameAttribute = theManifestDocument.CreateAttribute("name");
			theNameAttribute.Value = theName;
			theView.Attributes.Append(theNameAttribute);
			theNameAttribute = theManifestDocument.CreateAttribute("caption");
			theNameAttribute.Value = theCaption;
			theView.Attributes.Append(theNameAttribute);

			// create and populate mainpane under view
			XmlNode theMainPane = theManifestDocument.CreateElement("xsf:mainpane", XSF_NAMESPACE);
			theNameAttribute = theManifestDocument.CreateAttribute("transform");
			theNameAttribute.Value = theFilename;
			theMainPane.Attributes.Append(theNameAttribute);

			// append mainpane and view
			theView.AppendChild(theMainPane);
			// The new view goes at the end of xsf:views. The manifest default is not changed here.
			theViewRoot.AppendChild(theView);

			// <xsf:files>
			XmlNode theFile = theManifestDocument.SelectSingleNode("//xsf:files", theManifestNamespaceManager);

			XmlNode theFileNameNode = theManifestDocument.CreateElement("xsf:file", XSF_NAMESPACE);
			theNameAttribute = theManifestDocument.CreateAttribute("name");
			theNameAttribute.Value = theFilename;
			theFileNameNode.Attributes.Append(theNameAttribute);

			XmlNode theFilePropertiesNode = theManifestDocument.CreateElement("xsf:fileProperties", XSF_NAMESPACE);

			XmlNode theTempNode = theManifestDocument.CreateElement("xsf:property", XSF_NAMESPACE);
			theNameAttribute = theManifestDocument.CreateAttribute("name");
			theNameAttribute.Value = "lang";
			theTempNode.Attributes.Append(theNameAttribute);
			theNameAttribute = theManifestDocument.CreateAttribute("type");
			theNameAttribute.Value = "string";
			theTempNode.Attributes.Append(theNameAttribute);
			theNameAttribute = theManifestDocument.CreateAttribute("value");
			theNameAttribute.Value = System.Globalization.CultureInfo.CurrentCulture.LCID.ToString();
			theTempNode.Attributes.Append(theNameAttribute);

			theFilePropertiesNode.AppendChild(theTempNode);

			theTempNode = theManifestDocument.CreateElement("xsf:property", XSF_NAMESPACE);
			theNameAttribute = theManifestDocument.CreateAttribute("name");
			theNameAttribute.Value = "mode";
			theTempNode.Attributes.Append(theNameAttribute);
			theNameAttribute = theManifestDocument.CreateAttribute("type");
			theNameAttribute.Value = "string";
			theTempNode.Attributes.Append(theNameAttribute);
			theNameAttribute = theManifestDocument.CreateAttribute("value");
			theNameAttribute.Value = "1";
			theTempNode.Attributes.Append(theNameAttribute);

			theFilePropertiesNode.AppendChild(theTempNode);

			theTempNode = theManifestDocument.CreateElement("xsf:property", XSF_NAMESPACE);
			theNameAttribute = theManifestDocument.CreateAttribute("name");
			theNameAttribute.Value = "componentId";
			theTempNode.Attributes.Append(theNameAttribute);
			theNameAttribute = theManifestDocument.CreateAttribute("type");
			theNameAttribute.Value = "string";
			theTempNode.Attributes.Append(theNameAttribute);
			theNameAttribute = theManifestDocument.CreateAttribute("value");
			theNameAttribute.Value = "1";
			theTempNode.Attributes.Append(theNameAttribute);

			theFilePropertiesNode.AppendChild(theTempNode);

			theFileNameNode.AppendChild(theFilePropertiesNode);

			theFile.AppendChild(theFileNameNode);

			// write the transformed manifest
			string theCorrectedText = SolutionUtility.GetString(theManifestDocument, false);
			File.WriteAllText(theSolutionManifestPath, theCorrectedText);
		}
		/// <summary>
		/// Finds the manifest view by its old name and sets its new name and caption. When
		/// IsDefaultLayout is set, the xsf:views default is pointed at the new name. The view must
		/// exist under theOldName, or the attribute access fails.
		/// </summary>
		private void RenameInfoPathView(string theOldName, string theNewName, string theNewCaption, bool IsDefaultLayout)
		{
			string theFormPath = this.GetFormDirectory().FullName;

			string theSolutionManifestPath = Path.Combine(theFormPath, MANIFEST_FILENAME);

			XmlDocument theManifestDocument = new XmlDocument();
			theManifestDocument.Load(theSolutionManifestPath);

			XmlNamespaceManager theManifestNamespaceManager = SolutionUtility.LoadXmlNamespace(theManifestDocument);
			XmlNode theManifestViewNode = theManifestDocument.SelectSingleNode("//xsf:views/xsf:view[@name='" + theOldName + "']", theManifestNamespaceManager);

			XmlAttribute theNameAttribute = theManifestViewNode.Attributes["name"];
			theNameAttribute.Value = theNewName;
			theNameAttribute = theManifestViewNode.Attributes["caption"];
			theNameAttribute.Value = theNewCaption;

			if (IsDefaultLayout)
			{
				XmlNode theManifestViewRootNode = theManifestDocument.SelectSingleNode("//xsf:views", theManifestNamespaceManager);
				theNameAttribute = theManifestViewRootNode.Attributes["default"];
				theNameAttribute.Value = theNewName;
			}

			string theCorrectedText = SolutionUtility.GetString(theManifestDocument, false);
			File.WriteAllText(theSolutionManifestPath, theCorrectedText);
		}

		#endregion

		#region IDeploymentProfileModel Members

		/// <summary>
		/// Returns null for an unknown id. Profiles are only found here after the constructor,
		/// CreateDeploymentProfile or FastDeserializationSetup has registered them.
		/// </summary>
		public IDeploymentProfile GetDeploymentProfileById(Guid theId)
		{
			return (IDeploymentProfile)idsToDeploymentProfiles[theId];
		}

		public IFormViewModel GetFormViewById(Guid theFormViewId)
		{
			return form.GetFormViewById(theFormViewId);
		}


		/// <summary>
		/// Trims the name, checks it with SolutionUtility.IsNameValid, then compares it
		/// case-insensitively with every existing profile name. For example, when "Staging" exists,
		/// " staging " is refused with the DuplicateName message.
		/// </summary>
		public bool IsDeploymentProfileCreatable(string theName, out string theMessage)
		{
			Debug.Assert(theName != null);
			Debug.Assert(theName.Length > 0);

			theName = theName.Trim();

			bool theResult = SolutionUtility.IsNameValid(theName);
			theMessage = null;

			if (!theResult)
			{
				theMessage = Properties.Resources.InvalidDeploymentName;
			}
			else
			{
				foreach (IDeploymentProfile theProfile in deploymentProfiles)
				{
					if (theName.ToLower() == theProfile.GetName().ToLower())
					{
						theMessage = Properties.Resources.DuplicateName;
						theResult = false;
					}
				}
			}
			return theResult;
		}

		/// <summary>
		/// Adds the profile to both the list and the Id map, writes solution.xml and marks the
		/// model dirty. It throws with the validation message when the name is refused.
		/// </summary>
		public IDeploymentProfile CreateDeploymentProfile(string theName, string theDescription)
		{
			string theMessage = null;
			if (!this.IsDeploymentProfileCreatable(theName, out theMessage))
			{
				throw new Exception(theMessage);
			}

			DeploymentProfile theResult = new DeploymentProfile(theName, theDescription);

			deploymentProfiles.Add(theResult);
			idsToDeploymentProfiles[theResult.Id] = theResult;
			UpdateSolutionXml();
			this.isDirty = true;
			return theResult;
		}

		/// <summary>
		/// Both methods return new arrays built from the lists, so callers can iterate them while
		/// the lists change.
		/// </summary>
		public IDeploymentProfile[] GetDeploymentProfiles()
		{
			return (IDeploymentProfile[])deploymentProfiles.ToArray(typeof(IDeploymentProfile));
		}

		public IDeploymentVariant[] GetDeploymentVariants()
		{
			return (IDeploymentVariant[])deploymentVariants.ToArray(typeof(IDeploymentVariant));
		}

		/// <summary>
		/// An unknown id skips the load, but Update still runs and rewrites solution.xml.
		/// </summary>
		public void LoadDeploymentProfile(Guid theDeploymentProfileId, IDeploymentVariant[] theVariants)
		{
			DeploymentProfile theProfile = (DeploymentProfile)idsToDeploymentProfiles[theDeploymentProfileId];
			if (theProfile != null)
			{
				theProfile.Load(theVariants);
			}

			this.Update();
		}

		/// <summary>
		/// Settles pending entry states for the current variants. Entries marked Deleted are
		/// removed, entries marked New become Current, and the rest are left alone. Entries for
		/// variants no longer scanned are not visited. solution.xml is written, but isDirty is not
		/// changed.
		/// </summary>
		public void CommitDeploymentProfile(Guid theDeploymentProfileId)
		{
			DeploymentProfile theProfile = (DeploymentProfile)idsToDeploymentProfiles[theDeploymentProfileId];
			if (theProfile != null)
			{
				IDeploymentVariant[] theVariants = this.GetDeploymentVariants();
				for (int theIndex = 0, theSize = theVariants.Length; theIndex < theSize; theIndex++)
				{
					IDeploymentVariant theVariant = theVariants[theIndex];
					DeploymentProfileEntry theEntry = (DeploymentProfileEntry)theProfile.GetEntry(theVariant);
					if (theEntry != null)
					{
						if (theEntry.GetDisposition() == DeploymentProfileEntryDisposition.Deleted)
						{
							theProfile.DeleteEntry(theVariant);
						}
						else if (theEntry.GetDisposition() == DeploymentProfileEntryDisposition.New)
						{
							theEntry.Disposition = DeploymentProfileEntryDisposition.Current;
						}
					}
				}
				this.UpdateSolutionXml();
			}
		}

		/// <summary>
		/// Both the fixed default profile and the currently active profile are refused, each with
		/// its own resource message.
		/// </summary>
		public bool IsDeploymentProfileDeletable(Guid theDeploymentProfileId, out string theMessage)
		{
			bool theResult = true;
			theMessage = null;
			if (theDeploymentProfileId == SolutionConstants.DEFAULT_DEPLOYMENT_PROFILE_GUID)
			{
				theResult = false;
				theMessage = Properties.Resources.DefaultDeploymentProfileCannotBeDeleted;
			}
			else if (theDeploymentProfileId == this._activeDeploymentProfileGuid)
			{
				theResult = false;
				theMessage = Properties.Resources.ActiveDeploymentProfileCannotBeDeleted;
			}

			return theResult;
		}
		/// <summary>
		/// Removes the profile from both the map and the list and runs Update. isDirty is set even
		/// when the id matched no profile.
		/// </summary>
		public void DeleteDeploymentProfile(Guid theDeploymentProfileId)
		{
			string theMessage = null;
			if (!IsDeploymentProfileDeletable(theDeploymentProfileId, out theMessage))
			{
				throw new Exception(theMessage);
			}

			IDeploymentProfile theProfile = (IDeploymentProfile)idsToDeploymentProfiles[theDeploymentProfileId];
			if (theProfile != null)
			{
				idsToDeploymentProfiles.Remove(theProfile.Id);
				deploymentProfiles.Remove(theProfile);
				this.Update();
			}
			this.isDirty = true;
		}

		/// <summary>
		/// Copies a folder tree recursively, creating each target folder as it is reached.
		/// </summary>
		private static void CopyDirectory(string theSource, string theDestination)
		{
			if (!Directory.Exists(theDestination))
			{
				Directory.CreateDirectory(theDestination);
			}

			// copy all the files
			foreach (string theFile in Directory.GetFiles(theSource))
			{
				string theTargetFile = Path.Combine(theDestination, Path.GetFileName(theFile));
				// File.Copy here does not overwrite. Save clears the temp folder before copying,
				// so files left by an earlier Save that did not finish are gone.
				File.Copy(theFile, theTargetFile);
			}

			// copy all the subdirs
			foreach (string theSourceSubDir in Directory.GetDirectories(theSource))
			{
				string theDestSubDir = Path.Combine(theDestination, Path.GetFileName(theSourceSubDir));
				CopyDirectory(theSourceSubDir, theDestSubDir);
			}

		}

		/// <summary>
		/// Collects the slash-joined qualified names of all elements below the top element. For
		/// example, a template with my:root holding my:a, which holds my:b, yields "my:root/my:a"
		/// and "my:root/my:a/my:b". The top element is not added because its parent name is empty.
		/// Non-element nodes such as whitespace are skipped.
		/// </summary>
		private void getFormColumns(string parentName, List<string> columnNames, XmlNode theNode, XmlNamespaceManager theNamespaceManager)
		{
			XmlNodeList theXmlNodeList = theNode.ChildNodes;
			foreach (XmlNode theChildXmlNode in theNode.ChildNodes)
			{
				if (theChildXmlNode.NodeType == XmlNodeType.Element)
				{
					string theChildNodeName = theChildXmlNode.Name;
					if (parentName != null && parentName.Length > 0)
					{
						theChildNodeName = parentName + "/" + theChildNodeName;
						columnNames.Add(theChildNodeName);
					}
					if (theChildXmlNode.HasChildNodes)
					{
						this.getFormColumns(theChildNodeName, columnNames, theChildXmlNode, theNamespaceManager);
					}
				}
			}
		}
		/// <summary>
		/// Builds the package. It empties the temp folder, aligns the version in solution.xml with
		/// the calling assembly, copies solution.xml and the five subfolders into temp, applies the
		/// chosen profile's Current entries there, makes the cabinet, copies it to theFilename and
		/// clears the dirty flag.
		/// </summary>
		public void Save(Guid theDeploymentProfileGuid, string theFilename)
		{
			// GetTempDirectory creates the folder first, so this Delete always finds something to
			// delete. Leftovers from an earlier unfinished Save are removed here.
			string theTempDir = GetTempDirectory().FullName;
			Directory.Delete(theTempDir, true);
			Directory.CreateDirectory(theTempDir);

			string theSolutionXmlPath = Path.Combine(this.solutionDirectory, SOLUTION_FILENAME);
			string theSolutionXmlData = File.ReadAllText(theSolutionXmlPath);
			//replace version number for solution.xml
			XmlDocument theSolXmlDocument = new XmlDocument();
			theSolXmlDocument.LoadXml(theSolutionXmlData);
			XmlNode theSolMajorNode = theSolXmlDocument.SelectSingleNode("/SolutionModel/Version/MajorVersion");
			string SolMajorText = theSolMajorNode.InnerText;
			XmlNode theSolMinorNode = theSolXmlDocument.SelectSingleNode("/SolutionModel/Version/MinorVersion");
			string SolMinorText = theSolMinorNode.InnerText;
			XmlNode theSolBuildNode = theSolXmlDocument.SelectSingleNode("/SolutionModel/Version/Build");
			string SolBuildText = theSolBuildNode.InnerText;
			// Both version strings are built the same way, Major + "." + Minor followed directly
			// by Build, so versions 2, 1 and 5 give "2.15". When they differ, the three nodes are
			// overwritten with the assembly's numbers and solution.xml is saved back to the
			// working folder.
			string theSolVersion = SolMajorText + "." + SolMinorText + "" + SolBuildText;
			Version theVersion = System.Reflection.Assembly.GetCallingAssembly().GetName().Version;
			string theAssemblyVersion = theVersion.Major + "." + theVersion.Minor + "" + theVersion.Build;
			if (!string.Equals(theSolVersion, theAssemblyVersion, StringComparison.InvariantCultureIgnoreCase))
			{
				theSolMajorNode = theSolXmlDocument.SelectSingleNode("/SolutionModel/Version/MajorVersion");
				theSolMajorNode.InnerText = theVersion.Major.ToString();

				theSolMinorNode = theSolXmlDocument.SelectSingleNode("/SolutionModel/Version/MinorVersion");
				theSolMinorNode.InnerText = theVersion.Minor.ToString();

				theSolBuildNode = theSolXmlDocument.SelectSingleNode("/SolutionModel/Version/Build");
				theSolBuildNode.InnerText = theVersion.Build.ToString();
				theSolXmlDocument.Save(theSolutionXmlPath);
			}
			// Only solution.xml and the form, workflow, transaction, query and wsdl folders are
			// copied. Temp sits beside them, so the copy never includes itself.
			File.Copy(Path.Combine(solutionDirectory, SOLUTION_FILENAME), Path.Combine(theTempDir, SOLUTION_FILENAME));
			CopyDirectory(GetFormDirectory().FullName, Path.Combine(theTempDir, "form"));
			CopyDirectory(GetWorkflowDirectory().FullName, Path.Combine(theTempDir, "workflow"));
			CopyDirectory(GetTransactionDirectory().FullName, Path.Combine(theTempDir, "transaction"));
			CopyDirectory(GetQueryDirectory().FullName, Path.Combine(theTempDir, "query"));
			//Copy Webservices scheam and wsdl under: wsdl->schema, etc.
			CopyDirectory(GetWSDLDirectory().FullName, Path.Combine(theTempDir, "wsdl"));

			// Profile values are applied only for a non-default profile, and only for entries
			// whose disposition is Current. Executors are found in signaturesToDeploymentVariants,
			// so Update or DeserializationSetup must have filled that map first.
			if (theDeploymentProfileGuid != SolutionConstants.DEFAULT_DEPLOYMENT_PROFILE_GUID)
			{
				DeploymentProfile theProfile = (DeploymentProfile)GetDeploymentProfileById(theDeploymentProfileGuid);
				Debug.Assert(theProfile != null);

				foreach (string theVariantSig in theProfile.Variants)
				{
					DeploymentProfileEntry theEntry = (DeploymentProfileEntry)theProfile.GetEntry(theVariantSig);
					Debug.Assert(theEntry != null);

					if (theEntry.Disposition == DeploymentProfileEntryDisposition.Current)
					{
						DeploymentVariantExecutor theVariant = (DeploymentVariantExecutor)signaturesToDeploymentVariants[theVariantSig];

						Debug.Assert(theVariant != null);

						if (theVariant != null)
						{
							theVariant.SetValue(this, theEntry.Value, true);
						}
					}
				}
			}

			string theCABFilename = new FileInfo(theFilename).Name;

			// SolutionUtility.MakeCab is expected to leave the cabinet at temp\CAB under the bare
			// file name, which the next line copies out and overwrites any existing target.
			SolutionUtility.MakeCab(theTempDir, theCABFilename);

			File.Copy(Path.Combine(theTempDir, "CAB\\" + theCABFilename), theFilename, true);

			Directory.Delete(theTempDir, true);
			this.isDirty = false;
		}

		#endregion

		#region IFormModel Members

		/// <summary>
		/// Makes a view the default in the model and points the manifest default at that view's
		/// default layout. The manifest name is the view name, with "_" plus the signature unless
		/// the layout file is view1.xsl. solution.xml is not rewritten here.
		/// </summary>
		public void SetDefaultFormView(Guid theId)
		{
			this.form.DefaultFormViewId = theId;
			this.isDirty = true;
			FormViewModel theFormView = (FormViewModel)this.form.GetFormViewById(theId);
			string theManifestViewName = theFormView.GetName();
			FormViewLayoutModel theLayout = (FormViewLayoutModel)theFormView.GetDefaultLayout();
			Debug.Assert(theLayout != null);

			if (!theLayout.InfoPathName.Equals(VIEW1_FILENAME))
			{
				string theSignature = theFormView.Layouts.GetFormViewIndexerValueCollection(theLayout).GetSignature();
				theManifestViewName = theManifestViewName + "_" + theSignature;
			}

			this.SetDefaultLayoutInManifest(theManifestViewName);
		}

		/// <summary>
		/// XmlAttributeCollection.Append replaces any attribute that has the same name, so this
		/// sets default whether or not the attribute already existed.
		/// </summary>
		public void SetDefaultLayoutInManifest(string strName)
		{
			string theFormPath = this.GetFormDirectory().FullName;
			string theSolutionManifestPath = Path.Combine(theFormPath, MANIFEST_FILENAME);

			XmlDocument theManifestDocument = new XmlDocument();
			theManifestDocument.Load(theSolutionManifestPath);
			XmlNamespaceManager theManifestNamespaceManager = SolutionUtility.LoadXmlNamespace(theManifestDocument);
			XmlNode theManifestViewRootNode = theManifestDocument.SelectSingleNode("//xsf:views", theManifestNamespaceManager);

			XmlAttribute theNameAttribute = theManifestViewRootNode.Attributes["default"];
			theNameAttribute = theManifestViewRootNode.Attributes.Append(theManifestDocument.CreateAttribute("default"));
			theNameAttribute.Value = strName;

			string theCorrectedText = SolutionUtility.GetString(theManifestDocument, false);
			File.WriteAllText(theSolutionManifestPath, theCorrectedText);
		}

		/// <summary>
		/// Looks up the layout whose indexer signature matches. When none matches, it returns the
		/// view's default layout, so callers always get a layout while the view has one.
		/// </summary>
		public IFormViewLayoutModel QueryFormViewLayout(Guid theFormViewId, FormViewIndexerValue[] theIndexers)
		{
			IFormViewLayoutModel theResult = null;
			FormViewIndexerValueCollection theIndexerCollection = new FormViewIndexerValueCollection(theIndexers);
			string theIndexerValueSignature = theIndexerCollection.GetSignature();

			FormViewModel theView = (FormViewModel)this.form.GetFormViewById(theFormViewId);
			Debug.Assert(theView != null);

			theResult = theView.GetFormViewLayoutBySignature(theIndexerValueSignature);

			if (theResult == null)
			{
				// return the default layout instead
				theResult = theView.GetDefaultLayout();
			}
			return theResult;
		}

		/// <summary>
		/// A layout can be created only when the view has no layout with the same indexer
		/// signature. Otherwise the duplicate-indexers message is returned.
		/// </summary>
		public bool IsFormViewLayoutCreatable(Guid theFormViewId, FormViewIndexerValue[] theIndexers, out string theMessage)
		{
			theMessage = null;
			bool theResult;
			FormViewIndexerValueCollection theIndexerCollection = new FormViewIndexerValueCollection(theIndexers);
			string theIndexerValueSignature = theIndexerCollection.GetSignature();

			FormViewModel theView = (FormViewModel)this.form.GetFormViewById(theFormViewId);
			Debug.Assert(theView != null);

			IFormViewLayoutModel theExistingLayout = theView.GetFormViewLayoutBySignature(theIndexerValueSignature);

			theResult = (theExistingLayout == null);

			if (!theResult)
			{
				theMessage = Properties.Resources.DuplicateFormViewLayoutIndexers;
			}
			return theResult;
		}
		#endregion



		#region IFormModel Testing Members
		/// <summary>
		/// Both lookups go through the view's layout collection to find the indexer values stored
		/// for the layout.
		/// </summary>
		public string GetFormViewLayoutDisplayName(Guid theFormViewId, Guid theFormViewLayoutId)
		{
			FormViewModel theFormViewModel = (FormViewModel)this.form.GetFormViewById(theFormViewId);
			FormViewLayoutModel theModel = this.form.FormViews.GetFormViewLayoutById(theFormViewLayoutId);
			return theFormViewModel.Layouts.GetFormViewIndexerValueCollection(theModel).GetDisplayName();
		}

		public string GetFormViewLayoutIndexerValue(Guid theFormViewId, Guid theFormViewLayoutId, Guid theIndexId)
		{
			FormViewModel theFormViewModel = (FormViewModel)this.form.GetFormViewById(theFormViewId);
			FormViewLayoutModel theModel = this.form.FormViews.GetFormViewLayoutById(theFormViewLayoutId);
			return theFormViewModel.Layouts.GetFormViewIndexerValueCollection(theModel).GetIndexerValue(theIndexId);
		}
		#endregion

		#region Mutablility

		/// <summary>
		/// Changes the view's default layout in the model. The manifest default is rewritten only
		/// when this view is also the default form view, because the manifest holds just one
		/// default.
		/// </summary>
		public void SetDefaultFormViewLayout(Guid theFormViewId, Guid theFormViewLayoutId)
		{
			FormViewModel theFormViewModel = (FormViewModel)this.form.GetFormViewById(theFormViewId);
			Debug.Assert(theFormViewModel != null);

			theFormViewModel.DefaultFormViewLayoutId = theFormViewLayoutId;

			bool theIsDefaultView = ((FormViewModel)this.form.GetDefaultFormView()).Id.Equals(theFormViewId);

			if (theIsDefaultView)
			{
				string theManifestViewName = theFormViewModel.GetName();
				FormViewLayoutModel theLayout = (FormViewLayoutModel)theFormViewModel.GetDefaultLayout();

				if (!theLayout.InfoPathName.Equals(VIEW1_FILENAME))
				{
					string theSignature = theFormViewModel.Layouts.GetFormViewIndexerValueCollection(theLayout).GetSignature();
					theManifestViewName = theManifestViewName + "_" + theSignature;
				}

				this.SetDefaultLayoutInManifest(theManifestViewName);
			}

			this.isDirty = true;
		}


		#endregion

		#region Transaction Scripts Member
		/// <summary>
		/// Returns TransactionScriptModel model.
		/// </summary>
		/// <returns></returns>
		public TransactionScriptModel GetTransactionScriptModel()
		{
			return this.transactionScripts;
		}
		#endregion

		#region Query Scripts Member
		/// <summary>
		/// Returns QueryScriptModel model.
		/// </summary>
		/// <returns></returns>
		public QueryScriptModel GetQueryScriptModel()
		{
			return this.queryScripts;
		}
		#endregion


		#region Name Template Member
		/// <summary>
		/// Returns NameTemplateModel model.
		/// </summary>
		/// <returns></returns>
		public NameTemplateModel GetNameTemplateModel()
		{
			// Sub-models missing from an older solution.xml deserialize as null. They are created
			// empty on first access, and the web-service model is created without the wsdl folder
			// path the main constructor passes.
			if (this.nameTemplates == null)
			{
				this.nameTemplates = new NameTemplateModel();
			}
			return this.nameTemplates;
		}
		#endregion

		#region Thirdparty Webservices Member
		/// <summary>
		/// Returns ThirdPartyWebserviceModel model.
		/// </summary>
		/// <returns></returns>
		public ThirdPartyWebserviceModel GetThirdPartyWebservicesModel()
		{
			if (this.objWebservices == null)
			{
				this.objWebservices = new ThirdPartyWebserviceModel();
			}
			return this.objWebservices;
		}
		#endregion

        [Browsable(false)]
        public bool isDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        /// <summary>
        /// XmlIgnore keeps this flag out of solution.xml, so it resets to false on every load.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool isServerFile
        {
            get
            {
                return this._isServerFile;
            }
            set
            {
                this._isServerFile = value;
            }
        }

        /// <summary>
        /// Serialized with the model. IsDeploymentProfileDeletable refuses this id, and it decides
        /// whether the sync and push methods act at all.
        /// </summary>
        [Browsable(false)]
        public Guid ActiveDeploymentProfileId
        {
            get
            {
                return this._activeDeploymentProfileGuid;
            }
            set
            {
                this._activeDeploymentProfileGuid = value;
            }
        }

        /// <summary>
        /// ReadOnly(true) shows the type in a property grid without allowing edits there. It is
        /// still written to solution.xml.
        /// </summary>
        [Category("Talberen Solution"),
        Description("The Solution type- Solution for Forms or Solution for Documents"),
        ReadOnly(true)]
        public SolutionType SolutionType
        {
            get
            {
                return this._solutionType;
            }
            set
            {
                this._solutionType = value;
            }
        }

		#region Validation
		/// <summary>
		/// Validate the contained properties of data.
		/// </summary>
		/// <param name="pstrErrorList"></param>
		/// <returns></returns>
		public bool Validate(out List<string> pstrErrorList, bool pblnIsEnterpriseMode)
		{
			// Reports a missing active profile, or else appends the messages from that profile's
			// own Validate, which gets the current variants. It returns true only when the list is
			// empty. A deserialized model checked before DeserializationSetup always reports the
			// profile as missing because the Id map is still empty.
			pstrErrorList = new List<string>();

			//test ActiveDeploymentProfileId
			if (!this.idsToDeploymentProfiles.ContainsKey(ActiveDeploymentProfileId))
			{
				pstrErrorList.Add("Solution: No active deployment profile exist");
			}

			List<string> theList;

			//Call  DeploymentProfile.Validate
			if (this.idsToDeploymentProfiles.ContainsKey(ActiveDeploymentProfileId) && !this.GetDeploymentProfileById(ActiveDeploymentProfileId).Validate(out theList, pblnIsEnterpriseMode,
				this.GetDeploymentVariants()))
			{
				pstrErrorList.AddRange(theList);
			}

			return pstrErrorList.Count == 0; // if no error return true
		}
		#endregion
		#region Implementation
		/// <summary>
		/// Ensures FormView instance exists.
		/// </summary>
		/// <param name="theViewName">The view name.</param>
		/// <returns></returns>
		public FormViewModel EnsureView(string theViewName)
		{
			// The cast needs GetViews to return an actual FormViewModel array. Names are compared
			// case-insensitively, so "Main" finds "main", and only when no view matches is a new
			// one created.
			FormViewModel[] views = (FormViewModel[])(GetForm().GetViews());

			string name = theViewName.ToLower();
			for (int viewIndex = 0, viewSize = views.Length; viewIndex < viewSize; viewIndex++)
			{
				if (name == views[viewIndex].GetName().ToLower())
					return views[viewIndex];
			}

			// if not found then create it
			return (FormViewModel)(CreateFormView(theViewName));
		}

		/// <summary>
		/// Ensures the view layout exists for the given Key-Value pair.
		/// </summary>
		/// <param name="formViewModel">The view.</param>
		/// <param name="viv">The indexer values.</param>
		/// <returns></returns>
		public FormViewLayoutModel EnsureViewLayout(IFormViewModel formViewModel, FormViewIndexerValue[] viv)
		{
			// Matches by indexer signature. When nothing matches, a layout is created from the
			// blank view resource, which also writes the manifest and solution.xml.
			FormViewIndexerValueCollection indexers = new FormViewIndexerValueCollection(viv);
			string signature = indexers.GetSignature();
			FormViewModel viewModel = (FormViewModel)(formViewModel);

			IFormViewLayoutModel layout = viewModel.GetFormViewLayoutBySignature(signature);

			if (layout != null)
				return (FormViewLayoutModel)(layout);

			// create default layout
			return (FormViewLayoutModel)(CreateFormViewLayout(formViewModel.Id, viv));
		}

		/// <summary>
		/// Injects view header into the given layout.
		/// </summary>
		/// <param name="theViewFileContents">The Xsl.</param>
		/// <param name="theViewName">Name of the view.</param>
		/// <param name="theViewID">The view id.</param>
		/// <returns></returns>
		public string InjectViewHeader(string theViewFileContents, string theViewName, Guid theViewID)
		{
			// The header is inserted only when the control CLSID is missing, so calling this twice
			// does not add a second header.
			if (!theViewFileContents.Contains(SolutionConstants.VIEW_HEADER_CONTROL_CLSID))
			{
				Debug.Assert(Properties.Resources.ViewHeader.Contains(SolutionConstants.VIEW_HEADER_CONTROL_CLSID));
				Hashtable theHashTable = new Hashtable();
				theHashTable["FormViewId"] = theViewID.ToString();
				theHashTable["Layout"] = theViewName;
				string theXslHeader = this.ReplaceKeys(Properties.Resources.ViewHeader, theHashTable);
				// The insertion point is just after the ">" that closes the first "<body" tag,
				// matched case-insensitively. For example, "<html><BODY class='x'>" puts the
				// header right after "class='x'>". Without any "<body", IndexOf returns -1, the
				// search starts at 0 and the header lands after the first ">" in the text.
				int theInsertionPoint = theViewFileContents.IndexOf("<body", StringComparison.OrdinalIgnoreCase) + 1;
				theInsertionPoint = theViewFileContents.IndexOf(">", theInsertionPoint) + 1;
				theViewFileContents = theViewFileContents.Substring(0, theInsertionPoint) + theXslHeader + theViewFileContents.Substring(theInsertionPoint);
			}
			return theViewFileContents;
		}

		/// <summary>
		/// Gets the Form Available Fields.
		/// </summary>
		/// <returns></returns>
		public string[] GetFormFields()
		{
			// Copies template.xml into a unique temp folder, loads the copy, gathers element paths
			// in document order, then deletes the folder. Any deletion error is swallowed so the
			// field list is still returned.
			List<string> columnNames = new List<string>();
			string theFormPath = this.GetFormDirectory().FullName;
			XmlDocument xmlSchemaDoc = new XmlDocument();
			string theTempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			if (!Directory.Exists(theTempDir))
			{
				Directory.CreateDirectory(theTempDir);
			}
			File.Copy(Path.Combine(theFormPath, SolutionModel.TEMPLATE_FILENAME), Path.Combine(theTempDir, "CopyOftemplate.xml"), true);
			xmlSchemaDoc.Load(Path.Combine(theTempDir, "CopyOftemplate.xml"));
			getFormColumns(string.Empty, columnNames, xmlSchemaDoc, SolutionUtility.LoadXmlNamespace(xmlSchemaDoc));

			//Delete Temp folder
			try
			{
				Directory.Delete(theTempDir, true);
			}
			catch (System.Exception)
			{
			}

			return columnNames.ToArray();
		}

        /// <summary>
        /// For a non-default profile, applies every entry value that differs from its variant's
        /// default through the executor, then raises SolutionFilesUpdated. It returns whether any
        /// executor was applied. The local isDirty hides the property of the same name, so the
        /// model's dirty flag is not touched here.
        /// </summary>
        public bool PushVariantValuesToWorkflow(Guid activeDeploymentProfileGuid)
		{
			bool isDirty = false;

			if (activeDeploymentProfileGuid != SolutionConstants.DEFAULT_DEPLOYMENT_PROFILE_GUID)
			{
				IDeploymentVariant[] theVariants = GetDeploymentVariants();
				bool isUpdateFormOnly = false, isUrlVariantChanged = false;

				foreach (IDeploymentVariant theVariant in theVariants)
				{
					string varType = theVariant.GetSource().ToString();
					// A single Form or Data variant is enough to require the manifest to be
					// unlocked. The check runs once and throws the InfoPathOpened message while
					// the file is locked.
					if (varType.Equals("Form") || varType.Equals("Data"))
					{
						string theSolutionManifestPath = Path.Combine(GetSolutionFormPath(), MANIFEST_FILENAME);

						if (SolutionUtility.IsFileLocked(theSolutionManifestPath))
						{
							throw new Exception(Properties.Resources.InfoPathOpened);
						}

						break;
					}
				}

				isUpdateFormOnly = false;
				isUrlVariantChanged = false;
				DeploymentProfile theProfile = (DeploymentProfile)idsToDeploymentProfiles[activeDeploymentProfileGuid];
				foreach (IDeploymentVariant theVariant in theVariants)
				{
					DeploymentProfileEntry theEntry = (DeploymentProfileEntry)theProfile.GetEntry(theVariant);
					// Trailing slashes on the entry value are ignored in the comparison. For
					// example, "a/b/" against default "a/b" counts as unchanged and is skipped,
					// but a changed value is passed on with its slashes intact.
					if ((theEntry != null) && (theEntry.Value.TrimEnd(new char[] { '/' }) != theVariant.GetDefaultValue()))
					{
						DeploymentVariantExecutor theExecutor = theVariant as DeploymentVariantExecutor;
						if (theExecutor != null)
						{
							theExecutor.SetValue(this, theEntry.Value, false);

							// isUpdateFormOnly turns on for any applied executor other than form
							// data connection and XPath update. isUrlVariantChanged turns on only
							// for the workflow URL executor.
							if ((theExecutor.GetType() != typeof(DeploymentVariantExecutorFormDataConnectionImpl)) && (theExecutor.GetType() != typeof(DeploymentVariantExecutorXPathUpdateImpl)))
							{
								isUpdateFormOnly = true;

								if (theExecutor.GetType() == typeof(DeploymentVariantExecutorWorkflowUrlImpl))
								{
									isUrlVariantChanged = true;
								}
							}
							isDirty = true;
						}
					}
				}

				// The event fires whenever subscribers exist, even when nothing was applied and
				// both flags are false.
				if (this.SolutionFilesUpdated != null)
					this.SolutionFilesUpdated(isUpdateFormOnly, isUrlVariantChanged);
			}

			return isDirty;
		}
		#endregion
	}
}
