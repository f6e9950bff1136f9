/*
 * Builds a form template package in a temporary directory from a solution model XML document whose
 * form definition arrives as JSON. ProcessForm deserializes that JSON, flattens the data fields
 * into leaf bindings, and fills one shared keyword table that is applied to embedded resource
 * templates. That table produces the sample data, schema, template, one stylesheet per view, the
 * manifest, and the script and style files. Recursive helpers supply the custom-control stylesheet
 * text and the schema definition text. Per-view control builders are reset before each view, and
 * the manifest keys are set only after every view has been processed.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Talberen.Composer;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Services;
using MelriTro.Workflow.Shared;
using DeploymentProfile = Talberen.Composer.DeploymentProfile;
using DataConnection = MelriTro.Workflow.Shared.DataConnection;
using Utils = MelriTro.SharedInfra.Services.Utils;

namespace MelriTro.WF.Services
{
    internal partial class FormPackageing : IFormPackageing
    {
        private readonly ILogger<FormPackageing> Logger;
        #region Fields

        string schemaFile = "";
        string schemaNamespace = "";
        /// <summary>
        /// ProcessForm declares a local with this same name, so the template-writing code there
        /// never assigns this field.
        /// </summary>
        string templateFile = "";
        string sampleDataFile = "";
        string templateXml = "";
        string upgradeFile = "";
        /// <summary>
        /// ProcessForm also declares a local with this name for its default view, so that method
        /// leaves this field at its initial empty value.
        /// </summary>
        string defaultViewName = "";

        private string myPrefix;
        private string topLevelElement;
        private string target;

        private Hashtable fields;
        private String strTalberenF4HelpJavascript = "";
        private Hashtable repeatingSectionCaptions;
        private Hashtable currencyInfo;
        private Hashtable lookupControls;
        private Hashtable talberenWebServiceControls;
        private String calculatedJavascript = "";
        private String actionJavascript = "";
        private String customValidationsJavascript = "";
        private String fieldChangeLookupJavascript = "";
        private String fieldChangePoolJavascript = "";
        private String fieldChangeQueryJavascript = "";
        private String formValidationJavascript = "";
        private String attachmentValidationJavascript = "";
        private String fieldChangeTalberenWebServiceJavascript = "";
        private Hashtable objTalberenF4Help;
        private Hashtable webServiceLookupControls;
        private Hashtable fieldPacks;
        private ArrayList repeatingSections;
        private ArrayList urlControls;
        private bool includeComments;
        private bool includeAssignments;
        private bool includeProcesses;
        private bool includeAttachments;
        
        private bool isComposerForm;
        
        private ArrayList currentUserControls;
        private ArrayList formNameControls;
        private ArrayList assignmentControls;
        private ArrayList workflowParticipantControls;
        private ArrayList commentControls;
        private ArrayList queryControls;
        private ArrayList formValidationControls;
        private ArrayList attachmentControls;
        private ArrayList formHierarchyControls;
        private ArrayList formDataExchangeControls;
        private ArrayList sharePointUsersControls;
        private ArrayList sharePointUserMapControls;
        private ArrayList historyControls;
        private ArrayList formCompletionDelegationControls;        
        
        private int commentLength;

        private ArrayList buttonList;

        private string solutionVersion = null;

        private FormViewCollection viewFiles = null;
        private string[] nonBlankFields = new string[] {
            "string",
            "int",
            "integer",
            "double",
            "decimal",
            "boolean",
            "dateTime"
        };
        private string[] elements;
        private string[] elementTypes;
        private string[] dependentFields;

        //---------------constants ------------------------

        private const string PROMOTED_FIELDS_TEMPLATE = @"
<xsf:listProperties>
	<xsf:fields>
		{0}
	</xsf:fields>
</xsf:listProperties>
";
        /// <summary>
        /// Wrapper used only when at least one field is marked for reporting; {0} receives the
        /// concatenated REPORTED_FIELD_TEMPLATE tags.
        /// </summary>
        private const string REPORTED_FIELDS_TEMPLATE = @"
<xsf:reportingProperties>
	<xsf:reportingFields>
		{0}
	</xsf:reportingFields>
</xsf:reportingProperties>
";
        /// <summary>
        /// Placeholders are filled with string.Replace rather than String.Format: {0} list field
        /// name, {1} converted data type, {2} XPath binding, {3} max length, and {4} either empty
        /// or a leading-space aggregation attribute.
        /// </summary>
        private const string PROMOTED_FIELD_TEMPLATE = "<xsf:field name=\"{0}\" type=\"{1}\" node=\"{2}\" maxLength=\"{3}\" {4} ></xsf:field>";
        /// <summary>
        /// {2} is deliberately left in place when the field is first seen, and is later replaced
        /// with the viewName tags of every view recorded for that binding.
        /// </summary>
        private const string ENCRYPTED_FIELD_TEMPLATE = "<xsf:encryptField type=\"{0}\" binding=\"{1}\" ><xsf:viewNames>{2}</xsf:viewNames></xsf:encryptField>";
        /// <summary>
        /// Has no {2}; ProcessForm replaces {0}, {1} and {3} with the binding, the unconverted
        /// datatype and maxLength.
        /// </summary>
        private const string REPORTED_FIELD_TEMPLATE = "<xsf:field node=\"{0}\" type=\"{1}\" maxLength=\"{3}\"></xsf:field>";

        private const string VIEW_COMPONENT_TEMPLATE = @"
<xsf:file name=""{0}"">
	<xsf:fileProperties>
		<xsf:property name=""fileType"" type=""string"" value=""viewComponent""></xsf:property>
	</xsf:fileProperties>
</xsf:file>";

        /// <summary>
        /// {0} is the bare view name; the .xsl suffix added here matches the file name ProcessForm
        /// writes for each view.
        /// </summary>
        private const string VIEW_FILES_TEMPLATE = @"
<xsf:file name=""{0}.xsl"">
	<xsf:fileProperties>
		<xsf:property name=""lang"" type=""string"" value=""1033""></xsf:property>
		<xsf:property name=""mode"" type=""string"" value=""1""></xsf:property>
		<xsf:property name=""componentId"" type=""string"" value=""1""></xsf:property>
	</xsf:fileProperties>
</xsf:file>
";

        /// <summary>
        /// {0} names both the view and its transform file, and {1} is the view label after
        /// Utils.XmlEscape.
        /// </summary>
        private const string VIEWS_TEMPLATE = @"
		<xsf:view name=""{0}"" caption=""{1}"">
			<xsf:mainpane transform=""{0}.xsl""></xsf:mainpane>
		</xsf:view>
";

        /// <summary>
        /// One tag per view containing an encrypted field; the tags are concatenated into {2} of
        /// ENCRYPTED_FIELD_TEMPLATE.
        /// </summary>
        private const string ENCRYPTED_VIEW_TEMPLATE = "<xsf:viewName name=\"{0}\"></xsf:viewName>";
        /// <summary>
        /// Filled by Utils.ReplaceKeys with a table keyed guid, name, majorVersion and
        /// minorVersion, taken from the attributes of each FieldPack node.
        /// </summary>
        private const string FIELD_PACK_TEMPLATE = "<xsf2:fieldPack guid=\"{{guid}}\" name=\"{{name}}\" majorVersion=\"{{majorVersion}}\" minorVersion=\"{{minorVersion}}\"></xsf2:fieldPack>";
        /// <summary>
        /// Wrapper emitted only when at least one encrypted field exists; otherwise the
        /// EncryptedFields keyword becomes an empty string.
        /// </summary>
        private const string ENCRYPTED_FIELDS_TEMPLATE = @"
<xsf:encryptProperties>
	<xsf:encryptFields>
		{0}
	</xsf:encryptFields>
</xsf:encryptProperties>
";
        private const string ADO_ADAPTER_TEMPLATE = @"
<xsf:adoAdapter connectionName=""{{ConnectionName}}"" tableName=""{{TableName}}"" dataConnectionName=""{{Name}}"" commandText=""{{SelectStatement}}"" queryAllowed=""yes""></xsf:adoAdapter>";



        //---------------file names ------------------------
        private const string MANIFEST_FILENAME = "manifest.xsf";
        private const string SAMPLE_DATA_FILENAME = "sampledata.xml";

        private const string MYSCHEMA_FILENAME = "myschema.xsd";
        private const string TEMPLATE_FILENAME = "template.xml";
        /// <summary>
        /// svcustomform.js is written every time, while svexternalcontent.js and svcustomstyles.css
        /// are written only when there are references or non-blank CSS to put in them.
        /// </summary>
        private const string SVCUSTOMFORM_FILENAME = "svcustomform.js";
        private const string SVEXTERNALCONTENT_FILENAME = "svexternalcontent.js";
        private const string SVCUSTOMCSS_FILENAME = "svcustomstyles.css";

        /// <summary>
        /// Set at the start of ProcessForm; every output file and the .xsl scan are based on this
        /// directory.
        /// </summary>
        private string tmpDir;
        #endregion

        #region Processing steps
        //Steps are broken out to enable adding steps to handle complex processing 
        //without imposing strict order and number of steps

        //============Step 2 processing methods ========================

        public SolutionViewsInfo ProcessForm(XmlDocument theXmlDocument, string tmpDirectory, SolutionModel solutionModel)
        {
            //Process XML
            List<string> files = new List<string>();
            // Collects the default view name and flags for the four special views; it is returned
            // only when every step succeeds.
            SolutionViewsInfo solutionViewsInfo = new SolutionViewsInfo();
            try
            {
                // Stored on the instance before any file is written, because every path below and
                // the later Directory.GetFiles scan depend on it.
                this.tmpDir = tmpDirectory;
                string filePath = Path.Combine(this.tmpDir, solutionModel.SolutionName + ".xsn");
                XmlNode formJSON = theXmlDocument.SelectSingleNode("/SolutionModel/Form_JSON");
                // A missing Form_JSON node aborts processing before any file is produced.
                if(formJSON == null)
                {
                    throw new Exception("Unexpected null Form JSON.");
                }
                string formJSONStr = formJSON.InnerText;
                JsonSerializerSettings settings = new JsonSerializerSettings();
                // With TypeNameHandling.All, the JSON carries concrete type names, so elements can
                // come back as FormGroup, FormCustomControl or FormControl_Attachment, which the
                // type tests in innerProcessCustomControls rely on. The names are mapped through
                // FormModelBinder, built with the assembly that holds DataConnection.
                settings.TypeNameHandling = TypeNameHandling.All;
                settings.SerializationBinder = new FormModelBinder(typeof(DataConnection).Assembly);
                FormModel model = JsonConvert.DeserializeObject<FormModel>(formJSONStr, settings);

                // Raw XML text that is inserted verbatim as {0} into both the sample data and the
                // template resources.
                var schemaXml = theXmlDocument.SelectSingleNode("/SolutionModel/FormSchemaXml").InnerText;
                string promotedFields = "";
                string reportedFields = "";
                string encryptedFields = "";
                Dictionary<string, string> encryptedFieldInfo = new Dictionary<string, string>();
                Dictionary<string, List<string>> encryptedFieldViews = new Dictionary<string, List<string>>();
                ArrayList nameMDSAttributeList = new ArrayList();

                // Only the first schema of the model feeds the bindings and myschema.xsd.
                FormSchema schemas = model.Schema[0];
                // Flattened list of leaf fields with a non-empty binding, in document order. It
                // drives the manifest field tags here and the change handlers written to
                // svcustomform.js later.
                var bindings = this.getFormDataBindings((List<FormDataSchema>)schemas.Form_Data);

                for (int i = 0, ilen = bindings.Count; i < ilen; i++)
                {
                    FormDataSchema formDataSchema = bindings[i];
                    string nodeName = formDataSchema.nodeName;

                    nameMDSAttributeList.Add(new NameMDSAttributePair { Name = nodeName, MdsAttribute = ""});                    

                    // A field is promoted only when SPFieldName is non-empty. With SPFieldFunction
                    // "sum", for example, {4} becomes ` aggregation="sum"`; with no function, it
                    // becomes empty.
                    if(formDataSchema.SPFieldName != null &&  formDataSchema.SPFieldName.Length > 0)
                    {
                        string aggregation = (formDataSchema.SPFieldFunction != null && formDataSchema.SPFieldFunction.Length > 0) ? " aggregation=\"" + formDataSchema.SPFieldFunction + "\"" : "";
                        string promotedField = PROMOTED_FIELD_TEMPLATE
                            .Replace("{0}", formDataSchema.SPFieldName)
                            .Replace("{1}", Utils.convertDataType(formDataSchema.datatype))
                            .Replace("{2}", formDataSchema.binding) //X path
                            .Replace("{3}", Utils.getMaxLengthValue(formDataSchema.datatype))
                            .Replace("{4}", aggregation);
                        promotedFields += promotedField;
                    }

                    // Dictionary.Add throws ArgumentException if two leaves share the same
                    // binding. The view list starts empty and is filled while the views are
                    // scanned.
                    if (formDataSchema.encrypt)
                    {
                        string encryptedField = ENCRYPTED_FIELD_TEMPLATE
                            .Replace("{0}", Utils.convertDataType(formDataSchema.datatype))
                            .Replace("{1}", formDataSchema.binding);
                        encryptedFieldInfo.Add(formDataSchema.binding, encryptedField); //we'll add views later
                        encryptedFieldViews.Add(formDataSchema.binding, new List<string>());
                    }

                    // Unlike promoted fields, reported fields use the raw datatype string and the
                    // field's own maxLength, not the converted type and the derived length.
                    if (formDataSchema.AvailableForReporting)
                    {
                        string reportedField = REPORTED_FIELD_TEMPLATE
                            .Replace("{0}", formDataSchema.binding) //X path
                            .Replace("{1}", formDataSchema.datatype)
                            .Replace("{3}", formDataSchema.maxLength);
                        reportedFields += reportedField;
                    }
                }

                // Shared keyword table: keys added here remain for every later resource, so sample
                // data, schema, template, each view and the manifest are all filled from one
                // growing set of values.
                Hashtable replaceWords = new Hashtable();
                // Full path of manifest.xsf inside tmpDir. It serves both as the PublishUrl
                // keyword and as the path the manifest is finally written to.
                string publishUrl = new FileInfo(Path.Combine(this.tmpDir, MANIFEST_FILENAME)).FullName;
                files.Add(MANIFEST_FILENAME);
                replaceWords["PublishUrl"] = publishUrl;
                // One UTC instant feeds both date strings, so HyphenDate and ColonDate always
                // describe the same second.
                DateTime now = DateTime.UtcNow;
                string hyphenDate = GetHyphenDateString(now);
                replaceWords["HyphenDate"] = hyphenDate;
                string colonDate = GetColonDateString(now);
                replaceWords["ColonDate"] = colonDate;

                //-----------------------------------
                StringBuilder data = new StringBuilder();
                string dataConnectionsFragment = "";

                // Each DataConnection node holds the JSON for one connection. It is stored under
                // its name and contributes a fragment that becomes {1} of the sample data.
                XmlNodeList dataConnectionNodes = theXmlDocument.SelectNodes("/SolutionModel/DataConnection");
                if (dataConnectionNodes != null)
                {
                    foreach (XmlNode dataConnectionNode in dataConnectionNodes)
                    {
                        // Uses the same polymorphic serializer settings as the form model, so
                        // connection subtypes are resolved through the same binder.
                        DataConnection dataConnection = JsonConvert.DeserializeObject<DataConnection>(dataConnectionNode.InnerText, settings);
                        this.dataConnections[dataConnection.name] = dataConnection;
                        dataConnectionsFragment += LoadDataConnection(dataConnection);
                    }
                }
                // Keywords are replaced first, then String.Format fills {0} with the schema XML
                // and {1} with the connection fragments. Any unescaped brace that remains in the
                // resource after replacement would make Format throw.
                string sampleDataXml = String.Format(Utils.ReplaceKeys(Properties.Resource.Sampledata, replaceWords), schemaXml, dataConnectionsFragment);
                File.WriteAllText(Path.Combine(this.tmpDir, SAMPLE_DATA_FILENAME), sampleDataXml);
                files.Add(SAMPLE_DATA_FILENAME);
                //-----------------------------------
                // generate myschema.xsd
                StringBuilder schemaData = new StringBuilder();
                schemaData = this.getSchemaDefinition(schemas);
                // Placed in the shared table under schema_data, which the MySchema resource
                // receives when myschema.xsd is written.
                replaceWords["schema_data"] = schemaData.ToString();
                File.WriteAllText(Path.Combine(this.tmpDir, MYSCHEMA_FILENAME), Utils.ReplaceKeys(Properties.Resource.MySchema, replaceWords));
                files.Add(MYSCHEMA_FILENAME);
                //-----------------------------------
                // generate template.xml
                string templateFile = String.Format(Utils.ReplaceKeys(Properties.Resource.Template,
                    replaceWords), schemaXml);
                File.WriteAllText(Path.Combine(this.tmpDir, TEMPLATE_FILENAME), templateFile);
                files.Add(TEMPLATE_FILENAME);
                //-----------------------------------

                // view files
                string defaultViewName = null;
                XmlNode defaultViewNode = theXmlDocument.SelectSingleNode("/SolutionModel/DefaultView");
                if (defaultViewNode != null)
                {
                    // An explicit DefaultView node takes precedence; without one, the first view
                    // in model order becomes the default inside the loop.
                    defaultViewName = defaultViewNode.FirstChild.Value;
                }

                string viewFile = "";
                string viewsFile = "";
                // Image names gathered across all views; the HashSet keeps each name only once.
                HashSet<String> uniqueImages = new HashSet<String>();
                data = new StringBuilder();
                foreach (ComposerFormView formView in model.View)
                {
                    // Reset for each view, because ProcessCustomControls appends repeating and
                    // attachment templates into these builders. Their text is copied into the
                    // table right after, so each stylesheet receives only its own view's
                    // templates.
                    RepeatingCustomControls = new StringBuilder();
                    AttachmentCustomControls = new StringBuilder();
                    uniqueImages.UnionWith(this.getViewImages(formView));

                    string spGroup = formView.spGroup;

                    string viewName = String.Empty;

                    // A view with an spGroup gets a suffixed name: view "Approval" with spGroup
                    // "Managers" becomes "Approval-Managers", and that name is used for the .xsl
                    // file and the manifest entries.
                    if (spGroup != null && spGroup.Length > 0)
                    { 
                        viewName = formView.name + "-" + spGroup;
                    }
                    else
                    {
                        viewName = formView.name;
                    }

                    if (defaultViewName == null)
                    {
                        defaultViewName = viewName;
                    }
                    // Must run before the two builders are read on the next lines, since this call
                    // is what fills them.
                    replaceWords["CustomControls"] = this.ProcessCustomControls(formView, null);

                    replaceWords["RepeatingCustomControls"] = RepeatingCustomControls.ToString();
                    replaceWords["AttachmentCustomControls"] = AttachmentCustomControls.ToString();

                    String xslText = Utils.ReplaceKeys(Properties.Resource.View1, replaceWords);
                    // The name becomes a file name, so a view whose name or spGroup contains a
                    // character such as '/' stops the whole process before its file is written.
                    if (viewName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        throw new Exception("Invalid view name: " + viewName);
                    }
                    File.WriteAllText(Path.Combine(this.tmpDir, viewName + ".xsl"), xslText);
                    files.Add(viewName + ".xsl");

                    // Manifest fragments accumulate across views and are placed in the table only
                    // after the loop.
                    viewFile += VIEW_FILES_TEMPLATE.Replace("{0}", viewName);
                    viewsFile += VIEWS_TEMPLATE.Replace("{0}", viewName).Replace("{1}", Utils.XmlEscape(formView.label));

                    // Hands this view and the per-binding view lists to CheckIfViewContainsField.
                    // The lists it leaves are what the encryption tags read after the loop.
                    CheckIfViewContainsField(formView, encryptedFieldViews);

                       //SharedPoint View verification and validation
                    if (formView.name.Equals(WorkflowProps.ZenteVexPreProcessView, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // These checks use formView.name without the spGroup suffix and ignore
                        // case. A view can match at most one of the four names.
                        solutionViewsInfo.HasZenteVexPreProcessView = true;
                    }
                    else if (formView.name.Equals(WorkflowProps.ZenteVexPostProcessView, StringComparison.InvariantCultureIgnoreCase))
                    {
                        solutionViewsInfo.HasZenteVexPostProcessView = true;
                    }
                    else if (formView.name.Equals(WorkflowProps.ZenteVexProcessStatusView, StringComparison.InvariantCultureIgnoreCase))
                    {
                        solutionViewsInfo.HasZenteVexProcessStatusView = true;
                    }
                    else if (formView.name.Equals(WorkflowProps.ZenteVexResubmitView, StringComparison.InvariantCultureIgnoreCase))
                    {
                        solutionViewsInfo.HasZenteVexResubmitView = true;
                    }
                }


                solutionViewsInfo.DefaultViewName = defaultViewName;

                // For each encrypted binding, one viewName tag per recorded view is concatenated
                // into {2}. A binding with no recorded views gets an empty viewNames element.
                foreach (string fieldBinding in encryptedFieldInfo.Keys)
                {
                    string fieldTag = encryptedFieldInfo[fieldBinding];
                    List<string> viewNames = encryptedFieldViews[fieldBinding];
                    string encryptionViews = string.Empty;

                    foreach (string viewName in viewNames)
                    {
                        string encryptionView = ENCRYPTED_VIEW_TEMPLATE.Replace("{0}", viewName);
                        encryptionViews += encryptionView;
                    }
                    fieldTag = fieldTag.Replace("{2}", encryptionViews);
                    encryptedFields += fieldTag;
                }

                XmlNodeList fieldPacksNodes = theXmlDocument.SelectNodes("/SolutionModel/FieldPack");
                string fieldPacks = "";
                if (fieldPacksNodes != null)
                {
                    foreach (XmlNode fieldPacksNode in fieldPacksNodes)
                    {
                        Hashtable replaceWordsInManifest = new Hashtable();
                        // Each FieldPack element needs all four attributes; if one is missing,
                        // Attributes returns null and the .Value access throws.
                        replaceWordsInManifest["guid"] = ((XmlElement)fieldPacksNode).Attributes["guid"].Value;
                        replaceWordsInManifest["name"] = ((XmlElement)fieldPacksNode).Attributes["name"].Value;
                        replaceWordsInManifest["majorVersion"] = ((XmlElement)fieldPacksNode).Attributes["majorVersion"].Value;
                        replaceWordsInManifest["minorVersion"] = ((XmlElement)fieldPacksNode).Attributes["minorVersion"].Value;
                        fieldPacks += Utils.ReplaceKeys(FIELD_PACK_TEMPLATE, replaceWordsInManifest);
                    }
                }


                string promotedFieldsTags = string.Empty;
                // Each wrapper is applied only when its content is non-empty, so an absent
                // category yields an empty keyword instead of an empty XML block.
                if (promotedFields.Length > 0)
                {
                    promotedFieldsTags = PROMOTED_FIELDS_TEMPLATE.Replace("{0}", promotedFields);
                }
                
                string reportedFieldsTags = string.Empty;
                if (reportedFields.Length > 0)
                {
                    reportedFieldsTags = REPORTED_FIELDS_TEMPLATE.Replace("{0}", reportedFields);
                }

                string encryptedFieldsTags = string.Empty;
                if (encryptedFields.Length > 0)
                {
                    encryptedFieldsTags = ENCRYPTED_FIELDS_TEMPLATE.Replace("{0}", encryptedFields);
                }

                // Views, ViewFiles and EncryptedFields depend on every view, which is why these
                // keys are set only after the view loop.
                replaceWords["ViewFiles"] = viewFile;
                replaceWords["Views"] = viewsFile;
                replaceWords["FieldPacks"] = fieldPacks;
                replaceWords["PromotedFields"] = promotedFieldsTags;
                replaceWords["EncryptedFields"] = encryptedFieldsTags;
                replaceWords["DefaultView"] = defaultViewName;
                // processDataObjects receives the same connection nodes together with the files
                // list and directory, so it can add its own output alongside the rest.
                replaceWords["DataObjects"] = processDataObjects(dataConnectionNodes, files, this.tmpDir, null);
                replaceWords["ReportedFields"] = reportedFieldsTags;

                string manifestXmlStr = Utils.ReplaceKeys(Properties.Resource.Manifest, replaceWords);
                // Written to publishUrl, which is the manifest.xsf path already added to files at
                // the start.
                File.WriteAllText(publishUrl, manifestXmlStr);

                //Process external content reference files html, css and js; existing method to add custom js is also being used.
                StringBuilder sv_js_sb = new StringBuilder();
                foreach (FormDataSchema binding in bindings)
                {
                    // Per-field change handler: {0} is the escaped binding path into
                    // wsFormDataJson, {1} the node name used as a re-entry marker in
                    // $form.init_target, {2} the binding passed to rules and pools, and {3} the
                    // raw binding recorded in SVFormUpdatedXPaths. If init_target already equals
                    // this field's name, the handler clears it and returns, so the field's own
                    // nested change event does nothing.
                    String sv_js = @"
(function(field)
{
    $j($form.wsFormDataJson{0}).on(""propertyChange"", function(o, f)
    {
		if ($form.init_target == null) $form.init_target = ""{1}"";
		else if ($form.init_target == ""{1}"") {
			$form.init_target = null;
			return;
		}
		if ($j.inArray(""{3}"", SVFormUpdatedXPaths) < 0) SVFormUpdatedXPaths.push(""{3}"");
		Utils.setJSONtoXmlAttribute(this, ""c"", ""1"");
		try { $form.executeRules(""{2}""); } catch(e) {log.error(e);}
        try { handlePools(""{2}""); } catch(e) {log.error(e);}
		$form.init_target = null;
    });
})(""{1}"");
";
                    sv_js = sv_js.Replace("{0}", Utils.escapeNS(binding.binding));
                    sv_js = sv_js.Replace("{1}", binding.nodeName);
                    string binding0 = binding.binding;
                    // Rules and pools are given the first row of a repeating section unless the
                    // binding is already indexed. For example,
                    // "/my:myFields/my:G/my:Repeating_Content/my:X" becomes
                    // "/my:myFields/my:G/my:Repeating_Content[0]/my:X".
                    if (binding0.IndexOf("Repeating_Content[") == -1) binding0 = binding0.Replace("Repeating_Content", "Repeating_Content[0]");
                    sv_js = sv_js.Replace("{2}", binding0);
                    sv_js = sv_js.Replace("{3}", binding.binding);
                    sv_js_sb.Append(sv_js);
                    sv_js_sb.AppendLine("");
                }
                // The complete form JSON is appended after all handlers as a global variable named
                // formJSON.
                sv_js_sb.Append("var formJSON = ");
                sv_js_sb.Append(formJSONStr);
                sv_js_sb.AppendLine(";");
                String sv_js_val = Properties.Resource.SVCustomForm.Replace("{0}", sv_js_sb.ToString());
                // Placeholder {1} of the SVCustomForm resource is filled with the literal button
                // identifier submitButton.
                String submitButton = "submitButton";
                if (submitButton != null)
                {
                    sv_js_val = sv_js_val.Replace("{1}", submitButton);
                }
                // Custom JavaScript from the model is appended after a newline, following the
                // generated code, and only when it is not blank.
                XmlNode jsNode = theXmlDocument.SelectSingleNode("/SolutionModel/JavaScript");
                if (jsNode != null && jsNode.InnerText.Trim().Length > 0)
                {
                    sv_js_val += "\n" + jsNode.InnerText;
                }
                String sv_js_path = Path.Combine(this.tmpDir, SVCUSTOMFORM_FILENAME);
                File.WriteAllText(Path.Combine(this.tmpDir, SVCUSTOMFORM_FILENAME), sv_js_val);
                files.Add(SVCUSTOMFORM_FILENAME);

                // Called after the file is written, so it works on the completed svcustomform.js
                // at sv_js_path.
                ProcessSVCustomFormJsForViewJS(this.tmpDir, sv_js_path);

                String estr = String.Empty;
                XmlNodeList jsreferenceNode = theXmlDocument.SelectNodes("/SolutionModel/JavaScriptReference");
                if (jsreferenceNode != null && jsreferenceNode.Count > 0)
                {
                    foreach (XmlNode node in jsreferenceNode)
                    {
                        // Script references come first, then style references, concatenated with
                        // no separator between entries.
                        estr += MelriTro.Workflow.Shared.Constants.EXTJS_TEMPLATE.Replace("{0}", node.InnerText.Trim());
                    }
                }

                XmlNodeList cssreferenceNode = theXmlDocument.SelectNodes("/SolutionModel/CSSReference");
                if (cssreferenceNode != null && cssreferenceNode.Count > 0)
                {
                    foreach (XmlNode node in cssreferenceNode)
                    {
                        estr += "loadExternalStyle('{0}');".Replace("{0}", node.InnerText.Trim());
                    }
                }

                // The external-content file exists only when at least one script or CSS reference
                // was given.
                if(!string.IsNullOrEmpty(estr))
                {
                    File.WriteAllText(Path.Combine(this.tmpDir, SVEXTERNALCONTENT_FILENAME), estr);
                    files.Add(SVEXTERNALCONTENT_FILENAME);
                }

                XmlNode css0 = theXmlDocument.SelectSingleNode("/SolutionModel/DefaultCSS");
                XmlNode css1 = theXmlDocument.SelectSingleNode("/SolutionModel/CSS");
                // DefaultCSS is written before CSS, so rules in CSS come later in the combined
                // stylesheet. Blank nodes contribute nothing.
                if ((css0 != null && css0.InnerText.Trim().Length > 0) || (css1 != null && css1.InnerText.Trim().Length > 0))
                {
                    string css = "";
                    if (css0 != null && css0.InnerText.Trim().Length > 0)
                    {
                        css += css0.InnerText;
                    }
                    if (css1 != null && css1.InnerText.Trim().Length > 0)
                    {
                        css += css1.InnerText;
                    }
                    File.WriteAllText(Path.Combine(this.tmpDir, SVCUSTOMCSS_FILENAME), css);
                    files.Add(SVCUSTOMCSS_FILENAME);
                }
                //----------

                //copy view .xsl to view.xml file; its need for below manifest
                string[] viewXslFiles = Directory.GetFiles(tmpDir, "*.xsl");
                // Directory.GetFiles returns every .xsl file in tmpDir, not only the views written
                // above.
                for (int vxf = 0; vxf < viewXslFiles.Length; vxf++)
                {
                    string viewXslFile = viewXslFiles[vxf];

                    // File.Copy without the overwrite flag throws if the target file already
                    // exists in the directory.
                    File.Copy(viewXslFile, Utils.GetViewFilename(MelriTro.WF.Common.Constants.eXMLDOCUMENT_MSXML6, viewXslFile));
                }

                //-----------

                //create and process manifest.xsf
                var manifestXml = ProcessManifest(tmpDir, solutionModel);

                //  Get the customizations for the upgrade file 
                ProcessXslModifications(manifestXml, tmpDir);

                // Sample processing runs last, after the manifest and stylesheet modifications
                // have been applied.
                ProcessSampleFile(this.sampleDataFile);
                return solutionViewsInfo;
            }
            catch (Exception e)
            {
                String message = e.Message;
                throw e;
            }
        }

        

        private string ProcessCustomControls(ComposerFormView fv, DeploymentProfile dp)
        {
            // Starts the recursion at the view's top-level elements with no parent group.
            return this.innerProcessCustomControls(fv.Elements, dp, null);
        }
        
        /// <summary>
        /// Walks elements depth-first. Groups are descended into with themselves passed as the
        /// parent, and only FormCustomControl elements produce output; all other element types are
        /// ignored.
        /// </summary>
        private string innerProcessCustomControls(IList<FormElement> elements, DeploymentProfile dp, FormGroup parent)
        {
            StringBuilder customControlsXSL = new StringBuilder();
            foreach (FormElement formElement in elements)
            {
                if (formElement is FormGroup)
                {
                    customControlsXSL.Append(innerProcessCustomControls(((FormGroup)formElement).Elements, dp, (FormGroup) formElement));
                }
                else if (formElement is FormCustomControl)
                {
                    // Only the immediate parent counts, so a control inside a non-repeating group
                    // that itself sits inside a repeating group is treated as not repeating.
                    bool inRepeatingGroup = parent != null && parent.repeating;
                    if (formElement is FormControl_Attachment)
                    {
                        string matchString = ((FormCustomControl)formElement).binding;
                        // Keeps only the last path step: "/my:myFields/my:Files" gives "my:Files".
                        // A binding without '/' gives LastIndexOf -1, so the whole string is kept.
                        string factualString = matchString.Substring(matchString.LastIndexOf("/") + 1);
                        
                        if (inRepeatingGroup)
                        {
                            // Skips 13 characters of the group binding: for grpbinding
                            // "/my:myFields/my:Docs", this gives "my:Docs", and the select becomes
                            // "my:Docs/my:Repeating_Content/my:Files".
                            factualString = parent.grpbinding.Substring(("my:myFields").Length + 2) + "/my:Repeating_Content/" + factualString;
                        }
                        
                        // Inline output is only an apply-templates call with mode "_2"; the
                        // matching template text goes into AttachmentCustomControls, which
                        // ProcessForm copies into the view.
                        customControlsXSL.Append("<xsl:apply-templates select=\"" + factualString + "\" mode=\"_2\" />");
                        AttachmentCustomControls.Append(processAttachmentCustomControl((FormCustomControl)formElement, factualString, inRepeatingGroup));
                    }
                    else if (inRepeatingGroup)
                    {
                        // Repeating controls likewise emit an apply-templates call on the group's
                        // Repeating_Content here, and their template is placed in
                        // RepeatingCustomControls.
                        customControlsXSL.Append("<xsl:apply-templates select=\"" + parent.grpbinding.Substring(("my:myFields").Length + 2) + "/my:Repeating_Content\" mode=\"_2\" />");
                        RepeatingCustomControls.Append(processRepeatingCustomControl((FormCustomControl)formElement, parent));
                    }
                    else
                        customControlsXSL.Append(((FormCustomControl)formElement).processCustomControl());
                }
            }
            return customControlsXSL.ToString();
        }

        /// <summary>
        /// A repeating attachment reuses the RepeatCustomControl resource, with the match path as
        /// its group. A non-repeating attachment uses the AttachmentCustomControl resource, keyed
        /// by the same match path.
        /// </summary>
        private string processAttachmentCustomControl(FormCustomControl fcc, string matchString, bool repeating)
        {
            Hashtable attachmentCustomControlValues = new Hashtable();

            if (repeating)
            {
                attachmentCustomControlValues.Add("RepeatingGroup", matchString);
                attachmentCustomControlValues.Add("RepeatingCustomControl", fcc.processCustomControl());
                return Utils.ReplaceKeys(Properties.Resource.RepeatCustomControl, attachmentCustomControlValues);
            }
            else
            {
                attachmentCustomControlValues.Add("AttachmentCustomControl", fcc.processCustomControl());
                attachmentCustomControlValues.Add("AttachmentMatch", matchString);
                return Utils.ReplaceKeys(Properties.Resource.AttachmentCustomControl, attachmentCustomControlValues);
            }
        }

        private string processRepeatingCustomControl(FormCustomControl fcc, FormGroup parent)
        {
            Hashtable repeatingCustomControlValues = new Hashtable();
            repeatingCustomControlValues.Add("RepeatingCustomControl", fcc.processCustomControl());
            // Uses the same 13-character trim as innerProcessCustomControls, so the template's
            // group path matches the apply-templates select emitted there.
            repeatingCustomControlValues.Add("RepeatingGroup", parent.grpbinding.Substring(("my:myFields").Length + 2) + "/my:Repeating_Content");

            return Utils.ReplaceKeys(Properties.Resource.RepeatCustomControl, repeatingCustomControlValues);
        }

        private static string GetHyphenDateString(DateTime now)
        {
            return GetDateString(now, "-");
        }

        private static string GetColonDateString(DateTime now)
        {
            return GetDateString(now, ":");
        }

        /// <summary>
        /// The date part is always joined with '-'; only the time part uses c. For hour 7, minute 5
        /// and second 9 with ":", the output ends "T07:05:09", and with "-" it ends "T07-05-09".
        /// </summary>
        private static string GetDateString(DateTime now, string c)
        {
            StringWriter writer = new StringWriter();
            writer.Write(now.Year);
            writer.Write("-");
            if (now.Month < 10)
            {
                writer.Write("0");
            }
            writer.Write(now.Month);
            writer.Write("-");
            if (now.Day < 10)
            {
                writer.Write("0");
            }
            writer.Write(now.Day);
            writer.Write("T");
            if (now.Hour < 10)
            {
                writer.Write("0");
            }
            writer.Write(now.Hour);
            writer.Write(c);
            if (now.Minute < 10)
            {
                writer.Write("0");
            }
            writer.Write(now.Minute);
            writer.Write(c);
            if (now.Second < 10)
            {
                writer.Write("0");
            }
            writer.Write(now.Second);
            writer.Close();
            return writer.ToString();
        }

        /// <summary>
        /// Flattens the field tree recursively. Leaves with a non-empty binding are collected in
        /// order, and any other entry, including a leaf with an empty binding, is descended into
        /// through its Form_Data.
        /// </summary>
        private List<FormDataSchema> getFormDataBindings(List<FormDataSchema> fd)
        {
            List<FormDataSchema> formbindings = new List<FormDataSchema>();

            for (int i = 0, ilen = fd.Count; i < ilen; i++)
            {
                if (fd[i].isLeaf && fd[i].binding.Length > 0)
                {
                    formbindings.Add(fd[i]);
                }
                else
                {
                    formbindings.AddRange(this.getFormDataBindings((List<FormDataSchema>)fd[i].Form_Data));
                }
            }

            return formbindings;
        }

        /// <summary>
        /// Produces schema text for either the root FormSchema or a nested FormDataSchema. Any
        /// other object leaves the child list empty.
        /// </summary>
        private StringBuilder getSchemaDefinition(Object fs)
        {
            StringBuilder schema = new StringBuilder();

            IList<FormDataSchema> fd = new List<FormDataSchema>();

            if (fs is FormDataSchema)
            {
                fd = ((FormDataSchema)fs).Form_Data;
            }
            else if (fs is FormSchema)
            {
                 fd = ((FormSchema)fs).Form_Data;
            }

            // The reference list for the complex element is built from the same children that are
            // emitted below.
            StringBuilder referenceList = this.getSchemaElementReferences(fd);

            Hashtable replaceWordsInSchema = new Hashtable();
            // The root is emitted as myFields with a lax anyAttribute, while nested groups take
            // their nodeName and get no anyAttribute.
            if (fs is FormSchema)
            {
                replaceWordsInSchema["element"] = "myFields";
                replaceWordsInSchema["processContents"] = "<xsd:anyAttribute processContents=\"lax\" namespace=\"http://www.w3.org/XML/1998/namespace\"/>";
            }
            else
            {
                replaceWordsInSchema["element"] = ((FormDataSchema) fs).nodeName;
                replaceWordsInSchema["processContents"] = "";
            }
            replaceWordsInSchema["referenceList"] = referenceList.ToString();
            schema.Append(Utils.ReplaceKeys(Properties.Resource.MySchema_complexElement, replaceWordsInSchema));

            // A fresh table for element rows: every leaf shares minOccurs="0", an empty maxoccurs
            // and name_ref "name".
            replaceWordsInSchema = new Hashtable();
            replaceWordsInSchema["name_ref"] = "name";
            replaceWordsInSchema["minoccurs"] = "minOccurs=\"0\"";
            replaceWordsInSchema["maxoccurs"] = "";

            for (int i = 0, ilen = fd.Count; i < ilen; i++)
            {
                FormDataSchema item = fd[i];
                if (item.isLeaf)
                {
                    // A missing or empty datatype defaults to string. Only the literal "NA" makes
                    // the element nillable.
                    string datatype = "string";
                    if(fd[i].datatype != null && fd[i].datatype.Length > 0)
                        datatype = fd[i].datatype;

                    replaceWordsInSchema["datatype"] = "type=\"xsd:" + datatype + "\"";
                    if (datatype.Equals("NA"))
                    {
                        replaceWordsInSchema["nillable"] = "nillable=\"true\"";
                    }
                    else
                    {
                        replaceWordsInSchema["nillable"] = "";
                    }
                    // Drops the three-character prefix: "my:Amount" gives "Amount". A nodeName
                    // shorter than three characters makes Substring throw.
                    replaceWordsInSchema["binding"] = fd[i].nodeName.Substring(("my:").Length);
                    schema.Append(Utils.ReplaceKeys(Properties.Resource.MySchema_Element, replaceWordsInSchema));

                }
                else
                {
                    // Nested group definitions are appended in place, in the same order as their
                    // siblings, so the output follows the field tree depth-first.
                    schema.Append(this.getSchemaDefinition(item).ToString());
                }
            }
            return schema;
        }

        #endregion
    }
}
