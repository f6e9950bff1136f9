/*
 * Turns a solution-model XML document into a packaged form template. ProcessForm deserializes the
 * form model and the data connections from JSON held in that document. It writes sample data,
 * schema, template, one XSL per view, the manifest, and script and style files into the caller's
 * temporary folder, then packs every recorded file name into a CAB archive. Resource templates are
 * filled through one shared Hashtable passed to Utils.ReplaceKeys. The dataConnections map is
 * filled while sample data is built and read later by the custom-control walk, and the two
 * StringBuilder fields are reset per view and appended to during that walk.
 */
namespace Talberen.Composer
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Collections.Generic;
    using System.Xml;
    using Microsoft.Xml.XMLGen;
    using Newtonsoft.Json;
    using Microsoft.Deployment.Compression.Cab;
    using MelriTro.SharedInfra;
    using System.Drawing;
    using System.Web;
    using NLog;
    using System.Web.Configuration;
    using System.Web.Services.Description;
    using MelriTro.ComposerFormPackager;
    using Properties = MelriTro.ComposerFormPackager.Properties;

    // Builds the XSN package for an InfoPath-based form solution.
    // This will create the package for the form and all of it's views in the
    // tmp folder given by the caller, who is responsible for cleaning it up.

    public class BFFormXsnPackagerImpl
    {

        /// <summary>
        /// Names of the files written into tmpDir; each is also added to the archive list, so it is
        /// stored under this name inside the package.
        /// </summary>
        private const String MANIFEST_FILENAME = "manifest.xsf";
        private const String SAMPLE_DATA_FILENAME = "sampledata.xml";
        private const String MYSCHEMA_FILENAME = "myschema.xsd";
        private const String TEMPLATE_FILENAME = "template.xml";
        private const String SVCUSTOMFORM_FILENAME = "svcustomform.js";
        private const String SVCUSTOMEXTJS_FILENAME = "svexternal.js";
        private const String SVCUSTOMCSS_FILENAME = "svcustomstyles.css";
        private const String SVCUSTOMEXTCSS_FILENAME = "svexternal.css";
        /// <summary>
        /// The {{Key}} placeholders in these adapter templates are filled by Utils.ReplaceKeys from
        /// Hashtable entries of the same names, as processDataObject builds them.
        /// </summary>
        private const String ADO_ADAPTER_TEMPLATE = "\r\n<xsf:adoAdapter connectionString=\"{{ConnectionString}}\" commandText=\"{{SelectStatement}}\" queryAllowed=\"yes\" name=\"{{Name}}\"></xsf:adoAdapter>";
        /// <summary>
        /// SPFields and OrderByFields receive the concatenated output of getFields and
        /// getOrderByFields; processDataObject always sets SPGUID to an empty string.
        /// </summary>
        private const String SP_ADAPTER_TEMPLATE = "\r\n<xsf:sharepointListAdapter siteUrl=\"{{SPSiteURL}}\" sharepointGuid=\"{{SPGUID}}\" infopathGroup=\"{{SPListName}}\" queryAllowed=\"yes\" submitAllowed=\"no\" name=\"{{Name}}\">\r\n\t{{SPFields}}{{OrderByFields}}\r\n</xsf:sharepointListAdapter>";
        private const String REFDATA_ADAPTER_TEMPLATE = "\r\n<xsf:refDataAdapter baseUrl=\"{{BaseURL}}\" refObjId=\"{{RefObjId}}\" viewId=\"{{ViewId}}\"></xsf:refDataAdapter>";
        /// <summary>
        /// getFields fills this with a plain string Replace of the double-brace key, so one column
        /// name lands in both attributes.
        /// </summary>
        private const String SP_FIELD_TEMPLATE = "\r\n\t<xsf:field sharepointName=\"{{SPFieldName}}\" infopathName=\"{{SPFieldName}}\"></xsf:field>";
        private const String SP_ORDERBYFIELD_TEMPLATE = "\r\n\t<xsf:orderByField internalName=\"{{SPFieldName}}\" fieldName=\"{{SPDisplayName}}\" direction=\"{{SPFieldDirection}}\"></xsf:orderByField>";
        private const String WS_ADAPTER_TEMPLATE = "\r\n<xsf:webServiceAdapter name=\"{{Name}}\" wsdlUrl=\"{{WSDLURL}}\" >\r\n\t{{WSOperations}}\r\n</xsf:webServiceAdapter>";
        private const String WS_OPERATION_TEMPLATE = "\r\n<xsf:operation name=\"{{Name}}\" >\r\n\t<xsf:input source=\"{{Source}}\" ></xsf:input>\r\n</xsf:operation>";
        /// <summary>
        /// Filled once per FieldPack element of the solution model, from its guid, name,
        /// majorVersion and minorVersion attributes.
        /// </summary>
        private const String FIELD_PACK_TEMPLATE = "<xsf2:fieldPack guid=\"{{guid}}\" name=\"{{name}}\" majorVersion=\"{{majorVersion}}\" minorVersion=\"{{minorVersion}}\"></xsf2:fieldPack>";
        private const string INFOPATH_DFS_NS = "http://schemas.microsoft.com/office/infopath/2003/dataFormSolution";
        /// <summary>
        /// Literal token placed in a lookup control's search clause before it is handed to
        /// getCamlQuery; the clause is built in the lookup branch of innerProcessCustomControls.
        /// </summary>
        private const string LOOKUP_SEARCHKEY = "@[theReplacedSearchValue]";
        /// <summary>
        /// One JavaScript change handler per leaf binding. {0} to {3} are filled with
        /// String.Replace rather than String.Format, because the literal braces in the script body
        /// would make Format throw. {1} is the node name, used as the init_target re-entry guard.
        /// {3} is the raw binding, pushed once into SVFormUpdatedXPaths. {2} is the rule context
        /// passed to executeRules.
        /// </summary>
        private const String SVCUSTOMFORM_TEMPLATE = "\r\n(function(field)\r\n{\r\n    $j($form.wsFormDataJson{0}).on(\"propertyChange\", function(o, f)\r\n    {\r\n\t\tif ($form.init_target == null) $form.init_target = \"{1}\";\r\n\t\telse if ($form.init_target == \"{1}\") {\r\n\t\t\t$form.init_target = null;\r\n\t\t\treturn;\r\n\t\t}\r\n\t\tif ($j.inArray(\"{3}\", SVFormUpdatedXPaths) < 0) SVFormUpdatedXPaths.push(\"{3}\");\r\n\t\tUtils.setJSONtoXmlAttribute(this, \"c\", \"1\");\r\n\t\ttry { $form.executeRules(\"{2}\"); } catch(e) {log.error(e);}\r\n\t\t$form.init_target = null;\r\n    });\r\n})(\"{1}\");\r\n";
        /// <summary>
        /// {0} receives the concatenated promoted field elements; ProcessForm only uses this
        /// wrapper when at least one field was promoted.
        /// </summary>
        private const string PROMOTED_FIELDS_TEMPLATE = @"
<xsf:listProperties>
	<xsf:fields>
		{0}
	</xsf:fields>
</xsf:listProperties>
";
        private const string REPORTED_FIELDS_TEMPLATE = @"
<xsf:reportingProperties>
	<xsf:reportingFields>
		{0}
	</xsf:reportingFields>
</xsf:reportingProperties>
";
        /// <summary>
        /// {4} is either an empty string or a leading-space aggregation attribute built from
        /// SPFieldFunction.
        /// </summary>
        private const string PROMOTED_FIELD_TEMPLATE = @"<xsf:field name=""{0}"" type=""{1}"" node=""{2}"" maxLength=""{3}"" {4} ></xsf:field>";
        /// <summary>
        /// There is no {2}. ProcessForm fills {0} with the binding, {1} with the unconverted
        /// datatype and {3} with the binding's own maxLength.
        /// </summary>
        private const string REPORTED_FIELD_TEMPLATE = @"<xsf:field node=""{0}"" type=""{1}"" maxLength=""{3}""></xsf:field>";
        /// <summary>
        /// Manifest entry for each image that getImagePath produced on disk.
        /// </summary>
        private const string VIEW_COMPONENT_TEMPLATE = @"
<xsf:file name=""{0}"">
	<xsf:fileProperties>
		<xsf:property name=""fileType"" type=""string"" value=""viewComponent""></xsf:property>
	</xsf:fileProperties>
</xsf:file>";
        /// <summary>
        /// Manifest file entry for one view's XSL; {0} is the view name without the .xsl extension.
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
        /// {0} is used both as the view name and as the transform file name, so it must match the
        /// XSL written for that view; {1} is the XML-escaped label.
        /// </summary>
        private const string VIEWS_TEMPLATE = @"
		<xsf:view name=""{0}"" caption=""{1}"">
			<xsf:mainpane transform=""{0}.xsl""></xsf:mainpane>
		</xsf:view>
";
        /// <summary>
        /// Wraps the encrypted field elements; emitted only when at least one binding is marked
        /// encrypt.
        /// </summary>
        private const string ENCRYPTED_FIELDS_TEMPLATE = @"
<xsf:encryptProperties>
	<xsf:encryptFields>
		{0}
	</xsf:encryptFields>
</xsf:encryptProperties>
";
        /// <summary>
        /// {0} and {1} are filled while bindings are scanned, but {2} is left in place until every
        /// view has been checked, then replaced with the viewName list.
        /// </summary>
        private const string ENCRYPTED_FIELD_TEMPLATE = @"<xsf:encryptField type=""{0}"" binding=""{1}"" ><xsf:viewNames>{2}</xsf:viewNames></xsf:encryptField>";
        private const string ENCRYPTED_VIEW_TEMPLATE = @"<xsf:viewName name=""{0}""></xsf:viewName>";

        /// <summary>
        /// Keyed by connection name; a later connection with the same name replaces an earlier one.
        /// innerProcessCustomControls reads it, so it must be filled before views are processed.
        /// </summary>
        private Dictionary<String, DataConnection> dataConnections = new Dictionary<string, DataConnection>();
        /// <summary>
        /// Both builders are replaced with fresh ones at the start of each view, so each view's XSL
        /// only holds templates for its own repeating and attachment controls.
        /// </summary>
        private StringBuilder RepeatingCustomControls = new StringBuilder();
        private StringBuilder AttachmentCustomControls = new StringBuilder();
        /// <summary>
        /// Copied onto every custom control during the walk, so it should be set before ProcessForm
        /// is called.
        /// </summary>
        public String SolutionName { get; set; }
        /// <summary>
        /// Copied onto workflow participant controls as processdefinitionname.
        /// </summary>
        public String ProcessDefinitionName { get; set; }
        private static readonly Logger log = LogManager.GetLogger("Talberen.Composer");

        public BFFormXsnPackagerImpl()
        {
        }

        /// <summary>
        /// Builds a year-month-day date, then "T", then hour, minute and second with zero padding
        /// on every part except the year. The hyphen is fixed between date parts; dateSeparatorChar
        /// is used only between time parts. For hour 9, minute 5, second 30 with ":", the time
        /// reads "T09:05:30". ToString after Close still returns the written text, because
        /// StringWriter keeps its StringBuilder.
        /// </summary>
        private static String GetDateString(DateTime now, String dateSeparatorChar)
        {
            StringWriter sw = new StringWriter();
            sw.Write(now.Year);
            sw.Write("-");
            if (now.Month < 10)
                sw.Write("0");
            sw.Write(now.Month);
            sw.Write("-");
            if (now.Day < 10)
                sw.Write("0");
            sw.Write(now.Day);
            sw.Write("T");
            if (now.Hour < 10)
                sw.Write("0");
            sw.Write(now.Hour);
            sw.Write(dateSeparatorChar);
            if (now.Minute < 10)
                sw.Write("0");
            sw.Write(now.Minute);
            sw.Write(dateSeparatorChar);
            if (now.Second < 10)
                sw.Write("0");
            sw.Write(now.Second);
            sw.Close();
            return sw.ToString();
        }
        /// <summary>
        /// Hyphen form of the timestamp, e.g. time part "T09-05-30"; ProcessForm stores it under
        /// HyphenDate.
        /// </summary>
        private static String GetHyphenDateString(DateTime now)
        {
            return GetDateString(now, "-");
        }
        /// <summary>
        /// Colon form of the timestamp, e.g. "T09:05:30"; stored under ColonDate and also used per
        /// data connection.
        /// </summary>
        private static String GetColonDateString(DateTime now)
        {
            return GetDateString(now, ":");
        }

        /// <summary>
        /// For every node matched by theXPath that has a type attribute other than "hidden" and
        /// also has an id, appends a data-link attribute. For id "Total" the value is
        /// "my_myFields.my_Total.ws_text". Nodes without a type attribute are skipped.
        /// </summary>
        private void AddDataLinks(XmlNode theFormNode, string theXPath)
        {
            XmlNodeList buttonNodes = theFormNode.SelectNodes(theXPath);

            foreach (XmlNode aNode in buttonNodes)
            {
                if (aNode.Attributes["type"] != null && aNode.Attributes["type"].Value != "hidden")
                {
                    if (aNode.Attributes["id"] != null)
                    {
                        XmlAttribute dataLinkAttribute = theFormNode.OwnerDocument.CreateAttribute("data-link");
                        dataLinkAttribute.Value = "my_myFields.my_" + aNode.Attributes["id"].Value + ".ws_text";
                        aNode.Attributes.Append(dataLinkAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every package file into tmpDir in a fixed order and packs them into xsnFile. The
        /// order matters: data connections are loaded before views, because the views' custom
        /// controls read dataConnections. Views run before the manifest, because the manifest lists
        /// view and image files. processDataObjects runs before PackageCAB, because it can add web
        /// service schema files to the archive list.
        /// </summary>
        public void ProcessForm(XmlDocument theXmlDocument, String tmpDir, String xsnFile, DeploymentProfile dp)
        {
            log.Debug("ENTER: ProcessForm");
            // File names relative to tmpDir; PackFiles receives them in the order they were added.
            List<String> filesToArchive = new List<String>();
            FormModel theFormModel;
            // Promoted, reported and encrypted field markup is accumulated as strings and wrapped
            // in its section template only if non-empty.
            String Fields = "";
            String ReportedFields = "";
            String EncryptedFields = "";
            // collEncryptedPairs maps each encrypted binding to its half-filled field element.
            // collEncryptionFieldviews maps the same binding to the names of the views that show
            // it.
            Dictionary<string, String> collEncryptedPairs = new Dictionary<String, string>();
            Dictionary<string, List<string>> collEncryptionFieldviews = new Dictionary<String, List<string>>();

            try
            {

                // The whole form model comes from the JSON text of this node; without it nothing
                // can be built.
                XmlNode n_form = theXmlDocument.SelectSingleNode("/SolutionModel/Form_JSON");
                if(n_form == null)
                {
                    throw new Exception("Unexpected null Form JSON.");
                }
                
                String formSourceJSON = n_form.InnerText;
                // TypeNameHandling.All together with FormModelBinder lets type names embedded in
                // the JSON choose concrete element classes, such as groups and the various control
                // types. The same settings object is reused for data connections below.
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.TypeNameHandling = TypeNameHandling.All;
                settings.SerializationBinder = new FormModelBinder();
                theFormModel = JsonConvert.DeserializeObject<FormModel>(formSourceJSON, settings);
                log.Debug("Deserialized form model from JSON");
                String theFormSchemaXml = theXmlDocument.SelectSingleNode("/SolutionModel/FormSchemaXml").InnerText;

                //form->schema, there will only ever be one fn FormSchema
                FormSchema theFormSchema = theFormModel.Schema[0];
                log.Debug("Processing form data schema");
                // Flattens the schema tree into leaf nodes that carry a binding, in depth-first
                // order; this list drives the promoted, encrypted and reported sections and later
                // the JavaScript handlers.
                List<FormDataSchema> theBindings = getFormDataBindings((List<FormDataSchema>)theFormSchema.Form_Data);
                // One leaf may contribute independently to any of the three sections.
                for (int i = 0, max = theBindings.Count; i < max; i++)
                {
                    FormDataSchema fdBinding = theBindings[i];
                    if (fdBinding.SPFieldName != null && fdBinding.SPFieldName.Length > 0)
                    {
                        log.Debug("processing promoted field: " + fdBinding.SPFieldName + ", type: " + fdBinding.datatype + ", xpath: " + fdBinding.binding);
                        // For SPFieldFunction "sum" this yields ` aggregation="sum"` with a
                        // leading space; an empty or null function gives an empty string.
                        String aggregation = (fdBinding.SPFieldFunction != null && fdBinding.SPFieldFunction.Length > 0) ? " aggregation=\"" + fdBinding.SPFieldFunction + "\"" : "";
                        String promotedField = PROMOTED_FIELD_TEMPLATE.Replace("{0}", fdBinding.SPFieldName)
                            .Replace("{1}", Utils.convertDataType(fdBinding.datatype))
                            .Replace("{2}", fdBinding.binding)
                            .Replace("{3}", Utils.getMaxLengthValue(fdBinding.datatype))
                            .Replace("{4}", aggregation);
                        Fields += promotedField;
                    }
                    if (fdBinding.encrypt)
                    {
                        log.Debug("processing encrypted field: type: " + fdBinding.datatype + ", xpath: " + fdBinding.binding);
                        String encryptedField = ENCRYPTED_FIELD_TEMPLATE.Replace("{0}", Utils.convertDataType(fdBinding.datatype)).Replace("{1}", fdBinding.binding);
                        // Dictionary.Add throws ArgumentException if two leaves share a binding
                        // and both are encrypted, which aborts the whole package.
                        collEncryptedPairs.Add(fdBinding.binding, encryptedField);
                        collEncryptionFieldviews.Add(fdBinding.binding, new List<string>());
                    }
                    if (fdBinding.AvailableForReporting)
                    {
                        log.Debug("processing Reported fields : , xpath:" + fdBinding.binding);
                        // Unlike the promoted field, the datatype goes in as given rather than
                        // through Utils.convertDataType.
                        String reportedField = REPORTED_FIELD_TEMPLATE.Replace("{0}", fdBinding.binding);
                        reportedField = reportedField.Replace("{1}", fdBinding.datatype);
                        reportedField = reportedField.Replace("{3}", fdBinding.maxLength);
                        ReportedFields += reportedField;
                    }
                }

                // Keys accumulate across all resource templates, so later files also see earlier
                // keys such as schema_data; the per-view keys are overwritten on each pass.
                Hashtable htDocProperties = new Hashtable();
                // Full path of the manifest. Its name is added to the archive list first, but the
                // manifest itself is written near the end, once views, images and data objects are
                // known.
                String publishUrl = (new FileInfo(Path.Combine(tmpDir, MANIFEST_FILENAME))).FullName;
                filesToArchive.Add(MANIFEST_FILENAME);

                htDocProperties["PublishUrl"] = publishUrl;
                // One UTC timestamp feeds both date forms, so every template filled from
                // htDocProperties shows the same publish time.
                DateTime pubTime = DateTime.UtcNow;
                String hyphenDate = GetHyphenDateString(pubTime);
                htDocProperties["HyphenDate"] = hyphenDate;
                String colonDate = GetColonDateString(pubTime);
                htDocProperties["ColonDate"] = colonDate;
                StringBuilder sourceDate = new StringBuilder();

                /*******************************************************************
                 * create sampledata.xml
                 *******************************************************************/
                log.Debug("Creating sampledata.xml");
                String sampleDataNode = "";
                // Each connection is added to dataConnections and contributes one sample-data
                // node; all nodes are concatenated in document order.
                XmlNodeList theDataConnections = theXmlDocument.SelectNodes("/SolutionModel/DataConnection");
                if (theDataConnections != null)
                {
                    foreach (XmlNode n_dataConnection in theDataConnections)
                    {
                        DataConnection aDC = JsonConvert.DeserializeObject<DataConnection>(n_dataConnection.InnerText, settings);
                        dataConnections[aDC.name] = aDC;
                        sampleDataNode += LoadDataConnection(aDC);
                    }
                }
                // After key replacement, the Sampledata resource is used as a String.Format
                // pattern: {0} receives the form schema XML and {1} the concatenated connection
                // nodes.
                String sampleDataString = String.Format(Utils.ReplaceKeys(Properties.Resources.Sampledata, htDocProperties), theFormSchemaXml, sampleDataNode);
                File.WriteAllText(Path.Combine(tmpDir, SAMPLE_DATA_FILENAME), sampleDataString);
                filesToArchive.Add(SAMPLE_DATA_FILENAME);

                /******************************************************************
                 * create myschema.xsd
                 *******************************************************************/
                log.Debug("Creating myschema.xsd");
                StringBuilder schemaNodes = new StringBuilder();

                // Builds the nested complex-type and element definitions for the whole schema
                // tree, starting from the root FormSchema.
                schemaNodes = getSchemaDefinition(theFormSchema);

                htDocProperties["schema_data"] = schemaNodes.ToString();
                File.WriteAllText(Path.Combine(tmpDir, MYSCHEMA_FILENAME), Utils.ReplaceKeys(Properties.Resources.MySchema, htDocProperties));
                filesToArchive.Add(MYSCHEMA_FILENAME);

                /*******************************************************************
                 * create template.xml
                 *******************************************************************/
                log.Debug("Creating template.xml");
                // The Template resource takes the form schema XML as its only positional argument.
                String templateXMLstring = String.Format(Utils.ReplaceKeys(Properties.Resources.Template, htDocProperties), theFormSchemaXml);
                File.WriteAllText(Path.Combine(tmpDir, TEMPLATE_FILENAME), templateXMLstring);
                filesToArchive.Add(TEMPLATE_FILENAME);

                /**********************************************************************
                 * process form views
                 **********************************************************************/
                log.Debug("Processing form views");
                // An explicit DefaultView node wins; otherwise the first view's name is used, as
                // set in the loop below.
                XmlNode defaultViewNode = theXmlDocument.SelectSingleNode("/SolutionModel/DefaultView");
                String defaultView = null;
                if (defaultViewNode != null)
                {
                    defaultView = defaultViewNode.FirstChild.Value;
                }

                String filesInManifest = "";
                String viewsInManifest = "";

                HashSet<String> imageFiles = new HashSet<String>();
                sourceDate = new StringBuilder();

                foreach (ComposerFormView fv in theFormModel.View)
                {
                    RepeatingCustomControls = new StringBuilder();
                    AttachmentCustomControls = new StringBuilder();
                    imageFiles.UnionWith(getViewImages(fv));

                    String spGroup = fv.spGroup;
                    String viewname = String.Empty;

                    // For view "Approve" with spGroup "Managers" the name is "Approve-Managers".
                    // CheckIfViewContainsField derives the same name, and it must match because it
                    // is stored in the encrypted view lists.
                    if (spGroup != null && spGroup.Length > 0)
                        viewname = fv.name + "-" + spGroup;
                    else
                        viewname = fv.name;

                    if (defaultView == null)
                    {
                        defaultView = viewname;
                    }



                    // ProcessCustomControls fills the two builders as a side effect, so it must
                    // run before they are read on the next two lines. Every view uses the same
                    // View1 resource and differs only in these three keys.
                    htDocProperties["CustomControls"] = ProcessCustomControls(fv, dp);
                    htDocProperties["RepeatingCustomControls"] = RepeatingCustomControls.ToString();
                    htDocProperties["AttachmentCustomControls"] = AttachmentCustomControls.ToString();
                    String View1XSLString = Utils.ReplaceKeys(Properties.Resources.View1, htDocProperties);
                    File.WriteAllText(Path.Combine(tmpDir, viewname + ".xsl"), View1XSLString);
                    filesToArchive.Add(viewname + ".xsl");

                    filesInManifest += VIEW_FILES_TEMPLATE.Replace("{0}", viewname);
                    // The label is XML-escaped for the caption attribute; the view name is
                    // inserted as is.
                    viewsInManifest += VIEWS_TEMPLATE.Replace("{0}", viewname).Replace("{1}", Utils.XmlEscape(fv.label));

                    // Adds this view's name to each encrypted binding that one of its controls is
                    // bound to.
                    CheckIfViewContainsField(fv, collEncryptionFieldviews);
                }

                // Runs after all views, so each encrypted field lists every view that shows it; a
                // field shown in no view gets an empty viewNames element.
                foreach (string strPairKey in collEncryptedPairs.Keys)
                {
                    string strField = collEncryptedPairs[strPairKey];
                    List<string> lstViews = collEncryptionFieldviews[strPairKey];

                    string strViewList = string.Empty;
                    foreach (string value in lstViews)
                    {
                        string strView = ENCRYPTED_VIEW_TEMPLATE.Replace("{0}", value);
                        strViewList += strView;
                    }

                    strField = strField.Replace("{2}", strViewList);
                    EncryptedFields += strField;
                }

                /*******************************************************************
                 * process all image components
                 *******************************************************************/

                foreach (String imgFile in theFormModel.images.images.Keys)
                {
                    String imgData = getImagePath(imgFile, tmpDir, theFormModel.images.images);
                    if (imgData == null || !File.Exists(imgData))
                    {
                        log.Error("Skipping missing image: " + imgFile);
                        continue;
                    }
                    log.Debug("Processed image: " + imgData);
                    String imgFilename = Path.GetFileName(imgData);
                    filesInManifest += VIEW_COMPONENT_TEMPLATE.Replace("{0}", imgFilename);
                    filesToArchive.Add(imgFilename);
                }

                // Each FieldPack element must carry all four attributes, because they are read
                // without null checks.
                XmlNodeList theFieldPacks = theXmlDocument.SelectNodes("/SolutionModel/FieldPack");
                String theFieldPackNodes = "";
                if (theFieldPacks != null)
                {
                    foreach (XmlNode anFN in theFieldPacks)
                    {
                        Hashtable htFP = new Hashtable();
                        htFP["guid"] = ((System.Xml.XmlElement)anFN).Attributes["guid"].Value;
                        htFP["name"] = ((System.Xml.XmlElement)anFN).Attributes["name"].Value;
                        htFP["majorVersion"] = ((System.Xml.XmlElement)anFN).Attributes["majorVersion"].Value;
                        htFP["minorVersion"] = ((System.Xml.XmlElement)anFN).Attributes["minorVersion"].Value;
                        theFieldPackNodes += Utils.ReplaceKeys(FIELD_PACK_TEMPLATE, htFP);
                    }
                }


                // The wrappers are used only when non-empty; otherwise the manifest receives empty
                // strings for these keys.
                String thePromotedFieldsNodes = String.Empty;
                if (Fields.Length > 0)
                {
                    thePromotedFieldsNodes = PROMOTED_FIELDS_TEMPLATE.Replace("{0}", Fields);
                }

                String thePromotedReportedNodes = String.Empty;
                if (ReportedFields.Length > 0)
                {
                    thePromotedReportedNodes = REPORTED_FIELDS_TEMPLATE.Replace("{0}", ReportedFields);
                }

                String theEncryptedFieldsNodes = String.Empty;
                if (EncryptedFields.Length > 0)
                {
                    theEncryptedFieldsNodes = ENCRYPTED_FIELDS_TEMPLATE.Replace("{0}", EncryptedFields);
                }

                log.Debug("Processing manifest.xsf");
                htDocProperties["ViewFiles"] = filesInManifest;
                htDocProperties["Views"] = viewsInManifest;
                htDocProperties["FieldPacks"] = theFieldPackNodes;
                htDocProperties["PromotedFields"] = thePromotedFieldsNodes;
                htDocProperties["EncryptedFields"] = theEncryptedFieldsNodes;
                htDocProperties["DefaultView"] = defaultView;
                // Deserializes the connections a second time, here with TypeNameHandling.Auto, and
                // may append web service schema and sample files to filesToArchive.
                htDocProperties["DataObjects"] = processDataObjects(theDataConnections, filesToArchive, tmpDir, dp);
                htDocProperties["ReportedFields"] = thePromotedReportedNodes;

                // Written last among the XML files because it needs the view list, view and image
                // files, field packs and data objects gathered above.
                String manifestString = Utils.ReplaceKeys(Properties.Resources.Manifest, htDocProperties);
                File.WriteAllText(publishUrl, manifestString);

                /******************************************************************************
                 * process the custom JavaScript file
                 ******************************************************************************/
                log.Debug("Processing svcustomform.js");
                sourceDate = new StringBuilder();

                // One change handler per leaf binding, in the same depth-first order as
                // getFormDataBindings.
                foreach (FormDataSchema fd in theBindings)
                {
                    String newFn = SVCUSTOMFORM_TEMPLATE;
                    newFn = newFn.Replace("{0}", Utils.escapeNS(fd.binding));
                    newFn = newFn.Replace("{1}", fd.nodeName);

                    // Bindings inside a repeating group get an index for rule execution.
                    // "my:myFields/my:G/my:Repeating_Content/my:F" becomes
                    // ".../my:Repeating_Content[0]/my:F". A binding already containing
                    // "Repeating_Content[" is left unchanged, and otherwise every occurrence gets
                    // "[0]".
                    string ruleContext = fd.binding;
                    if (ruleContext.IndexOf("Repeating_Content[") == -1)
                        ruleContext = ruleContext.Replace("Repeating_Content", "Repeating_Content[0]");
                    newFn = newFn.Replace("{2}", ruleContext);
                    newFn = newFn.Replace("{3}", fd.binding);
                    sourceDate.Append(newFn);
                    sourceDate.AppendLine("");
                }
                // The full form JSON is embedded as a global formJSON variable after the handlers,
                // then placed into the SVCustomForm resource at {0}.
                sourceDate.Append("var formJSON = ");
                sourceDate.Append(formSourceJSON);
                sourceDate.AppendLine(";");

                string svCustomFormContent = Properties.Resources.SVCustomForm.Replace("{0}", sourceDate.ToString());

                // The load event is a constant, so the replacement of {1} below always runs.
                string formLoadEvent = "submitButton";

                if (!string.IsNullOrWhiteSpace(formLoadEvent))
                {
                    svCustomFormContent = svCustomFormContent.Replace("{1}", formLoadEvent);
                }

                // Solution-specific script, if non-blank, is appended after the generated code.
                XmlNode jsNode = theXmlDocument.SelectSingleNode("/SolutionModel/JavaScript");
                if (jsNode != null && jsNode.InnerText.Trim().Length > 0)
                {
                    svCustomFormContent = svCustomFormContent + "\n" + jsNode.InnerText;
                }
                File.WriteAllText(Path.Combine(tmpDir, SVCUSTOMFORM_FILENAME), svCustomFormContent);
                filesToArchive.Add(SVCUSTOMFORM_FILENAME);

                /******************************************************************************
                 * process the external JavaScript file
                 ******************************************************************************/
                XmlNodeList jsreferencenodes = theXmlDocument.SelectNodes("/SolutionModel/JavaScriptReference");
                // Despite the .js name, this file holds one script tag per JavaScriptReference,
                // each using the node's trimmed text as src.
                if (jsreferencenodes != null && jsreferencenodes.Count > 0)
                {
                    log.Debug("Processing: svexternal.js");
                    String jsHTML = "";
                    foreach (XmlNode jsnode in jsreferencenodes)
                    {
                        jsHTML += "<script src=\"{0}\"></script>".Replace("{0}", jsnode.InnerText.Trim());
                    }
                    File.WriteAllText(Path.Combine(tmpDir, SVCUSTOMEXTJS_FILENAME), jsHTML);
                    filesToArchive.Add(SVCUSTOMEXTJS_FILENAME);
                }

                /******************************************************************************
                 * process styling files
                 ******************************************************************************/
                XmlNode defaultcssnode = theXmlDocument.SelectSingleNode("/SolutionModel/DefaultCSS");
                XmlNode cssnode = theXmlDocument.SelectSingleNode("/SolutionModel/CSS");
                // The default CSS is written first and the custom CSS after it, so custom rules
                // come later in the cascade. Blank parts are skipped, and nothing separates the
                // two texts.
                if ((defaultcssnode != null && defaultcssnode.InnerText.Trim().Length > 0) ||
                      (cssnode != null && cssnode.InnerText.Trim().Length > 0))
                {
                    log.Debug("Processing: svcustomstyles.css");
                    String cssText = "";
                    if (defaultcssnode != null && defaultcssnode.InnerText.Trim().Length > 0)
                    {
                        cssText += defaultcssnode.InnerText;
                    }
                    if (cssnode != null && cssnode.InnerText.Trim().Length > 0)
                    {
                        cssText += cssnode.InnerText;
                    }
                    File.WriteAllText(Path.Combine(tmpDir, SVCUSTOMCSS_FILENAME), cssText);
                    filesToArchive.Add(SVCUSTOMCSS_FILENAME);
                }

                /******************************************************************************
                 * process the external CSS file
                 ******************************************************************************/
                XmlNodeList cssreferencenodes = theXmlDocument.SelectNodes("/SolutionModel/CSSReference");
                // Holds one stylesheet link tag per CSSReference node, with the trimmed text as
                // href.
                if (cssreferencenodes != null && cssreferencenodes.Count > 0)
                {
                    log.Debug("Processing: svexternal.css");
                    String cssHTML = "";
                    foreach (XmlNode cssnode2 in cssreferencenodes)
                    {
                        cssHTML += "<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />".Replace("{0}", cssnode2.InnerText.Trim());
                    }
                    File.WriteAllText(Path.Combine(tmpDir, SVCUSTOMEXTCSS_FILENAME), cssHTML);
                    filesToArchive.Add(SVCUSTOMEXTCSS_FILENAME);
                }

                /******************************************************************************
                 * package the whole shebang
                 ******************************************************************************/
                PackageCAB(tmpDir, filesToArchive, xsnFile);
                log.Debug("EXIT: ProcessForm");
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Depth-first flattening: a leaf with a non-empty binding is kept and not descended into.
        /// Any other node, including a leaf whose binding is empty, is descended into through its
        /// Form_Data.
        /// </summary>
        private List<FormDataSchema> getFormDataBindings(List<FormDataSchema> fd)
        {
            List<FormDataSchema> l = new List<FormDataSchema>();
            for (int j = 0, max = fd.Count; j < max; j++)
            {
                if (fd[j].isLeaf && fd[j].binding.Length > 0)
                {
                    l.Add(fd[j]);
                    continue;
                }
                l.AddRange(getFormDataBindings((List<FormDataSchema>)fd[j].Form_Data));
            }
            return l;
        }
        /// <summary>
        /// Produces one schema reference per child node, in child order, from the MySchema_Element
        /// resource. name_ref is "ref" and binding is the full nodeName with its prefix. Every
        /// reference is optional through minOccurs="0".
        /// </summary>
        private StringBuilder getSchemaElementReferences(IList<FormDataSchema> fdList)
        {
            StringBuilder references = new StringBuilder();
            Hashtable ht = new Hashtable();
            ht["name_ref"] = "ref";
            ht["datatype"] = "";
            ht["minoccurs"] = "minOccurs=\"0\"";
            ht["maxoccurs"] = "";
            ht["nillable"] = "";

            for (int j = 0, max = fdList.Count; j < max; j++)
            {
                FormDataSchema fdNode = fdList[j];
                // A rowbindings child is the repeating-content node, so it gets
                // maxOccurs="unbounded".
                ht["binding"] = fdList[j].nodeName;
                /* new logic to include repeating content*/
                if (fdNode.type == "rowbindings")
                    ht["maxoccurs"] = "maxOccurs=\"unbounded\"";
                references.Append(Utils.ReplaceKeys(Properties.Resources.MySchema_Element, ht));
            }
            return references;
        }
        /// <summary>
        /// Collects img_src values from a view or group and all nested elements. Views and groups
        /// recurse through Elements; any FormControl adds its own non-empty image source.
        /// Duplicates collapse in the HashSet.
        /// </summary>
        private HashSet<String> getViewImages(object fe)
        {
            HashSet<String> l = new HashSet<String>();
            IList<FormElement> list = new List<FormElement>();
            if (fe is FormGroup) list = ((FormGroup)fe).Elements;
            if (fe is ComposerFormView) list = ((ComposerFormView)fe).Elements;

            for (int j = 0, max = list.Count; j < max; j++)
            {
                l.UnionWith(getViewImages(list[j]));
            }

            if (fe is FormControl)
            {
                String imgSource = ((FormControl)fe).img_src;
                if (imgSource != null && imgSource.Length > 0)
                    l.Add(imgSource);
            }
            return l;
        }
        /// <summary>
        /// Emits one complex element for the given node, with references to its children. It then
        /// emits element definitions for the leaf children and recurses for the non-leaf ones. The
        /// output is a flat sequence in which each complex element is followed by its descendants'
        /// definitions. The root FormSchema is named myFields and also gets a lax anyAttribute for
        /// the xml namespace.
        /// </summary>
        private StringBuilder getSchemaDefinition(object fs)
        {
            StringBuilder sb = new StringBuilder();
            IList<FormDataSchema> fdList = new List<FormDataSchema>();
            if (fs is FormDataSchema)
            {
                fdList = ((FormDataSchema)fs).Form_Data;
            }
            else if (fs is FormSchema)
            {
                fdList = ((FormSchema)fs).Form_Data;
            }
            StringBuilder references = getSchemaElementReferences(fdList);
            Hashtable ht = new Hashtable();

            if (fs is FormSchema)
            {
                ht["element"] = "myFields";
                ht["processContents"] = "<xsd:anyAttribute processContents=\"lax\" namespace=\"http://www.w3.org/XML/1998/namespace\"/>";
            }
            else
            {
                ht["element"] = ((FormDataSchema)fs).nodeName;
                ht["processContents"] = "";
            }
            ht["referenceList"] = references.ToString();
            sb.Append(Utils.ReplaceKeys(Properties.Resources.MySchema_complexElement, ht));


            // A fresh table, so settings from the reference pass above do not leak into the
            // element definitions.
            ht = new Hashtable();
            ht["name_ref"] = "name";
            ht["minoccurs"] = "minOccurs=\"0\"";
            ht["maxoccurs"] = "";
            for (int j = 0, max = fdList.Count; j < max; j++)
            {
                FormDataSchema fd_native = fdList[j];
                if (fd_native.isLeaf == true)
                {
                    // A leaf without a datatype becomes xsd:string; datatype "NA" produces
                    // type="xsd:NA" with nillable="true".
                    String datatype = "string";
                    if (fdList[j].datatype != null && fdList[j].datatype.Length > 0)
                        datatype = fdList[j].datatype;

                    ht["datatype"] = "type=\"xsd:" + datatype + "\"";
                    if (datatype == "NA")
                    {
                        ht["nillable"] = "nillable=\"true\"";
                    }
                    else
                    {
                        ht["nillable"] = "";
                    }
                    // The first three characters are removed on the assumption that the name
                    // starts with "my:", so "my:Amount" becomes "Amount". Here name_ref is "name",
                    // so this defines the element that the references point to.
                    ht["binding"] = fdList[j].nodeName.Substring("my:".Length);
                    sb.Append(Utils.ReplaceKeys(Properties.Resources.MySchema_Element, ht));
                }
                else
                {
                    sb.Append(getSchemaDefinition(fd_native).ToString()); // this is a recursive call
                }
            }
            return sb;
        }
        /// <summary>
        /// Returns the concatenated DataObject markup for all connections, in document order, for
        /// the manifest's DataObjects key.
        /// </summary>
        private String processDataObjects(XmlNodeList theDataConnections, List<String> filesToArchive, String tmpDir, DeploymentProfile dp)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode anDC in theDataConnections)
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.TypeNameHandling = TypeNameHandling.Auto;
                settings.SerializationBinder = new FormModelBinder();
                DataConnection aDC = JsonConvert.DeserializeObject<DataConnection>(anDC.InnerText, settings);
                log.Debug("Deserialized data connection from JSON");
                sb.Append(processDataObject(aDC, filesToArchive, tmpDir, dp));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds one sample-data node for a connection. It uses its own UTC timestamp rather than
        /// the publish time. The Fields entry is an empty sample record: name "Orders" with columns
        /// Id and Total gives `&lt;d:Orders Id="" Total=""/&gt;`, provided SafeXmlNodeName leaves
        /// those names as they are.
        /// </summary>
        private String LoadDataConnection(DataConnection dc)
        {
            Hashtable htDC = new Hashtable();
            htDC["ColonDate"] = GetColonDateString(DateTime.UtcNow);
            htDC["Name"] = Utils.XmlEscape(dc.name);
            // DCLib holds the literal text "dcLib" as a flag, not the library value itself.
            if (dc.dcLib != null && dc.dcLib.Trim().Length > 0)
            {
                htDC["DCLib"] = "dcLib";
            }
            else
            {
                htDC["DCLib"] = "";
            }

            String fields = Utils.SafeXmlNodeName(dc.name);
            String sampleRecord = "<d:" + fields;
            foreach (string spFieldName in dc.columns)
            {
                sampleRecord = sampleRecord + " " + Utils.SafeXmlNodeName(spFieldName) + "=\"\"";
            }
            sampleRecord += "/>";

            // Wraps one d:Field per sort column, carrying its internal name, display name and
            // direction, inside an element named after the connection.
            String orderByFields = "<d:" + fields + ">";
            foreach (OrderByColumn theOrderByColumn in dc.orderByColumns)
            {
                orderByFields += "<d:Field";
                orderByFields += " InternalName = \"" + Utils.SafeXmlNodeName(theOrderByColumn.spSortField.InternalName) + "\" DisplayName = \"" + Utils.SafeXmlNodeName(theOrderByColumn.spSortField.DisplayName) + "\" Direction = \"" + Utils.SafeXmlNodeName(theOrderByColumn.spSortField.Direction) + "\"";
                orderByFields += "/>";
            }
            orderByFields = orderByFields + "</d:" + fields + ">";

            htDC["OrderByFields"] = orderByFields;
            htDC["Fields"] = sampleRecord;
            // A blank cached value becomes an empty string here, whereas processDataObject
            // defaults it to "no".
            if (dc.cached != null && dc.cached.Trim().Length > 0)
            {
                htDC["Cached"] = dc.cached;
            }
            else
            {
                htDC["Cached"] = "";
            }
            return Utils.ReplaceKeys(Properties.Resources.dataConnection, htDC);
        }
        /// <summary>
        /// Builds one DataObject entry, choosing the adapter by connection type. Any other type
        /// value sets no Adapter entry. Deployment variants keyed by prefix plus connection name
        /// override the stored server, list name or connection string.
        /// </summary>
        private String processDataObject(DataConnection theDC, List<String> filesToArchive, String tmpDir, DeploymentProfile dp)
        {
            Dictionary<String, DeploymentVariant> variants = dp.DeploymentVariants;

            Hashtable htDataObject = new Hashtable();
            htDataObject["Name"] = Utils.XmlEscape(theDC.name);
            htDataObject["InitOnLoad"] = theDC.retrieveOnLoad ? "yes" : "no";
            htDataObject["DCLib"] = theDC.dcLib != null ? theDC.dcLib : "";
            htDataObject["Cached"] = theDC.cached != null ? theDC.cached : "no";

            if (theDC.type == "ADO")
            {

                Hashtable htAdoAdapter = new Hashtable();

                // ADO takes its connection string from the variant or from connectionString, then
                // substitutes the workstation token; ADORaw below uses server and does no
                // substitution.
                htAdoAdapter["ConnectionString"] = replaceConnStringTokens(getDCVariant("DataConnection_", variants, theDC.name, theDC.connectionString));
                htAdoAdapter["SelectStatement"] = buildSelectStatement(theDC);
                htAdoAdapter["Name"] = theDC.name;

                htDataObject["Adapter"] = Utils.ReplaceKeys(ADO_ADAPTER_TEMPLATE, htAdoAdapter);
            }
            else if (theDC.type == "ADORaw")
            {
                Hashtable htAdoAdapter = new Hashtable();
                htAdoAdapter["ConnectionString"] = getDCVariant("DataConnection_", variants, theDC.name, theDC.server);
                htAdoAdapter["SelectStatement"] = buildSelectStatement(theDC);
                htAdoAdapter["Name"] = theDC.name;
                htDataObject["Adapter"] = Utils.ReplaceKeys(ADO_ADAPTER_TEMPLATE, htAdoAdapter);
            }
            else if (theDC.type == "SPList")
            {
                Hashtable htSPAdapter = new Hashtable();
                // The site URL and the list name can both be overridden per deployment through the
                // SiteUrl_ and ListName_ variants.
                htSPAdapter["SPSiteURL"] = getDCVariant("SiteUrl_", variants, theDC.name, theDC.server);
                htSPAdapter["SPGUID"] = "";
                htSPAdapter["SPListName"] = Utils.XmlEscape(getDCVariant("ListName_", variants, theDC.name, theDC.table));
                htSPAdapter["Name"] = Utils.XmlEscape(theDC.name);
                htSPAdapter["SPFields"] = getFields(theDC.columns);
                htSPAdapter["OrderByFields"] = getOrderByFields(theDC.orderByColumns);
                htDataObject["Adapter"] = Utils.ReplaceKeys(SP_ADAPTER_TEMPLATE, htSPAdapter);
            }
            else if (theDC.type == "SOAP")
            {
                // table names the single web service operation, and its input source is the file
                // table + ".xml".
                Hashtable htWSAdapter = new Hashtable();
                htWSAdapter["WSDLURL"] = theDC.server;
                htWSAdapter["Name"] = theDC.name;

                Hashtable ht = new Hashtable();
                ht["Name"] = theDC.table;
                ht["Source"] = theDC.table + ".xml";
                htWSAdapter["WSOperations"] = Utils.ReplaceKeys(WS_OPERATION_TEMPLATE, ht);

                htDataObject["Adapter"] = Utils.ReplaceKeys(WS_ADAPTER_TEMPLATE, htWSAdapter);

                // Only the first type schema key is used; more than one is logged as a warning.
                List<string> schemaLocationVals = new List<string>(theDC.typeSchema.Keys);
                string schemaLocation = "";

                if (schemaLocationVals.Count > 1)
                {
                    log.Warn("SOAP data connection has more than one type schema");
                }

                if (schemaLocationVals.Count != 0)
                {
                    schemaLocation = schemaLocationVals[0];
                }

                // Writes the schema and sample files for this connection and adds their names to
                // the archive list.
                createWebServiceSchema(theDC.name, theDC.typeSchema[schemaLocation], tmpDir, filesToArchive);
            }
            else if (theDC.type == "RefData")
            {
                // RefData maps server, table and view onto the base URL, reference object id and
                // view id.
                Hashtable htWSAdapter = new Hashtable();
                htWSAdapter["BaseURL"] = theDC.server;
                htWSAdapter["RefObjId"] = theDC.table;
                htWSAdapter["ViewId"] = theDC.view;
                htDataObject["Adapter"] = Utils.ReplaceKeys(REFDATA_ADAPTER_TEMPLATE, htWSAdapter);
            }

            return Utils.ReplaceKeys(Properties.Resources.DataObject, htDataObject);
        }
        /// <summary>
        /// Looks up prefix + dcName in the deployment variants. For prefix "SiteUrl_" and
        /// connection "Customers" the key is "SiteUrl_Customers"; if no such variant exists,
        /// defaultValue is returned unchanged.
        /// </summary>
        private String getDCVariant(string prefix, Dictionary<String, DeploymentVariant> variants, string dcName, string defaultValue)
        {
            string variantName = prefix + dcName;
            if (variants.ContainsKey(variantName))
            {
                return variants[variantName].GetValue();
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes three files for a web service connection: name.xsd from the wsSchema resource,
        /// name1.xsd holding the raw type schema, and name.xml with sample data. The sample root is
        /// dfs:myFields, with queryFields generated from element `name` and dataFields from
        /// `nameResponse`, both in the tns namespace. The namespace is taken from the tns prefix
        /// declared on the schema root.
        /// </summary>
        private void createWebServiceSchema(string name, string typeSchemaXml, String tmpDir, List<String> filesToArchive)
        {
            XmlDocument wsdlDoc = new XmlDocument();
            wsdlDoc.LoadXml(typeSchemaXml);
            Hashtable htWSSchema = new Hashtable();
            String wsNamespace = wsdlDoc.DocumentElement.GetNamespaceOfPrefix("tns");
            htWSSchema["WS_Namespace"] = wsNamespace;
            htWSSchema["Name"] = name;

            /*****************************************************
             * Create the file contaning the web service schema
             *****************************************************/
            FileInfo wsSchemaFile = new FileInfo(Path.Combine(tmpDir, name + ".xsd"));
            File.WriteAllText(wsSchemaFile.FullName, Utils.ReplaceKeys(Properties.Resources.wsSchema, htWSSchema));
            filesToArchive.Add(wsSchemaFile.Name);

            FileInfo wsSchemaFile1 = new FileInfo(Path.Combine(tmpDir, name + "1.xsd"));
            // name1.xsd must be on disk before the schema set is loaded from that path below.
            File.WriteAllText(wsSchemaFile1.FullName, typeSchemaXml);
            filesToArchive.Add(wsSchemaFile1.Name);

            /*************************************************************
             * Create the sampleData object representing the XSD 
             *************************************************************/
            FileInfo sampleDataFile = new FileInfo(Path.Combine(tmpDir, name + ".xml"));
            // The name is recorded before the file is written, since the writer creates it at this
            // path.
            filesToArchive.Add(sampleDataFile.Name);

            XmlTextWriter writer = new XmlTextWriter(sampleDataFile.FullName, null);

            try
            {
                writer.Formatting = System.Xml.Formatting.Indented;

                XmlSampleGenerator xsg;
                System.Xml.Schema.XmlSchemaSet schemaSet = new System.Xml.Schema.XmlSchemaSet();
                schemaSet.Add(null, wsSchemaFile1.FullName);

                writer.WriteStartElement("dfs", "myFields", INFOPATH_DFS_NS);
                writer.WriteAttributeString("xmlns", "dfs", null, INFOPATH_DFS_NS);
                writer.WriteAttributeString("xmlns", "tns", null, wsNamespace);

                writer.WriteStartElement("queryFields", INFOPATH_DFS_NS);

                xsg = new XmlSampleGenerator(schemaSet, new XmlQualifiedName(name, wsNamespace));
                // MaxThreshold and ListLength of 1 keep the generated sample to a single
                // occurrence of each repeating item.
                xsg.MaxThreshold = 1;
                xsg.ListLength = 1;
                xsg.WriteXml(writer);

                writer.WriteEndElement();
                writer.WriteStartElement("dataFields", INFOPATH_DFS_NS);

                xsg = new XmlSampleGenerator(schemaSet, new XmlQualifiedName(name + "Response", wsNamespace));

                xsg.MaxThreshold = 1;
                xsg.ListLength = 1;
                xsg.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// One field element per column in list order; column "Title" gives sharepointName="Title"
        /// and infopathName="Title".
        /// </summary>
        private String getFields(List<String> fields)
        {
            StringBuilder sb = new StringBuilder();
            foreach (String field in fields)
            {
                sb.Append(SP_FIELD_TEMPLATE.Replace("{{SPFieldName}}", field));
            }
            return sb.ToString();
        }
        /// <summary>
        /// One orderByField element per sort column, taking internal name, display name and
        /// direction from spSortField.
        /// </summary>
        private String getOrderByFields(List<OrderByColumn> fields)
        {
            StringBuilder sb = new StringBuilder();
            foreach (OrderByColumn field in fields)
            {
                String newOrderByField = SP_ORDERBYFIELD_TEMPLATE.Replace("{{SPFieldName}}", field.spSortField.InternalName)
                .Replace("{{SPDisplayName}}", field.spSortField.DisplayName)
                .Replace("{{SPFieldDirection}}", field.spSortField.Direction);

                sb.Append(newOrderByField);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Replaces the [%WorkstationID%] token with the machine name of the host running this
        /// code.
        /// </summary>
        private String replaceConnStringTokens(String s)
        {
            return s.Replace("[%WorkstationID%]", System.Environment.MachineName);
        }
        /// <summary>
        /// Doubles every quote character inside an identifier: with quote `"`, the name a"b becomes
        /// a""b. Null passes through as null.
        /// </summary>
        private static String escapeIdentifier(String name, String quote)
        {
            return name == null ? name : name.Replace(quote, quote + quote);
        }
        /// <summary>
        /// Builds a SELECT for the connection's columns and table in one of three quoting styles,
        /// then passes it through SecurityElement.Escape because it goes into an XML attribute.
        /// Each column is aliased by its SafeXmlNodeName. For type ADO, columns Id and Name, table
        /// Orders and order column Id, the SQL is SELECT "Id" as "Id","Name" as "Name" FROM
        /// "Orders" as "Orders" order by "Id", if the names stay unchanged. An empty column list
        /// leaves nothing between SELECT and FROM.
        /// </summary>
        private String buildSelectStatement(DataConnection dc)
        {
            String orderBy = "";
            if (dc.orderColumn != null && dc.orderColumn.Length > 0)
                orderBy = " order by \"" + escapeIdentifier(dc.orderColumn, "\"") + "\"";

            // In the ADO form the table alias is the escaped table name itself rather than its
            // SafeXmlNodeName.
            if (dc.type.Equals("ADO"))
            {
                String select = "";
                int count = 0;
                foreach (string spFieldName in dc.columns)
                {
                    if (count > 0)
                        select += ",";
                    select = select + "\"" + escapeIdentifier(spFieldName, "\"") + "\" as \"" + Utils.SafeXmlNodeName(spFieldName) + "\"";
                    count++;
                }
                return SecurityElement.Escape("SELECT " + select + " FROM \"" + escapeIdentifier(dc.table, "\"") + "\" as \"" + escapeIdentifier(dc.table, "\"") + "\"" + orderBy);
            }
            else
            {
                string server = dc.server.ToLower();
                String select = "SELECT ";
                int count = 0;
                // A server string containing "mysql" switches to backtick quoting, with order by
                // built inline.
                if (server.Contains("mysql"))
                {
                    foreach (string spFieldName in dc.columns)
                    {
                        if (count > 0)
                            select += ",";
                        select = select + "`" + escapeIdentifier(spFieldName, "`") + "` as `" + Utils.SafeXmlNodeName(spFieldName) + "`";
                        count++;
                    }
                    select = select + " FROM `" + escapeIdentifier(dc.table, "`") + "` as `" + Utils.SafeXmlNodeName(dc.table) + "`";
                    if (dc.orderColumn != null && dc.orderColumn.Length > 0)
                        select = select + " order by `" + escapeIdentifier(dc.orderColumn, "`") + "`";
                }
                else
                {
                    foreach (string spFieldName in dc.columns)
                    {
                        if (count > 0)
                            select += ",";

                        select = select + "\"" + escapeIdentifier(spFieldName, "\"") + "\" as \"" + Utils.SafeXmlNodeName(spFieldName) + "\"";
                        count++;
                    }
                    // A server string containing "oracle" drops the table alias; every other
                    // server gets the double-quoted alias.
                    if (!server.Contains("oracle"))
                        select = select + " FROM \"" + escapeIdentifier(dc.table, "\"") + "\" as \"" + Utils.SafeXmlNodeName(dc.table) + "\"" + orderBy;
                    else
                        select = select + " FROM \"" + escapeIdentifier(dc.table, "\"") + "\"" + orderBy;
                }
                return SecurityElement.Escape(select);
            }
        }
        /// <summary>
        /// Entry point for one view; top-level controls have no parent group.
        /// </summary>
        private String ProcessCustomControls(ComposerFormView fv, DeploymentProfile dp)
        {
            return innerProcessCustomControls(fv.Elements, dp, null);
        }
        /// <summary>
        /// Builds a CAML OrderBy element. A direction equal to "False" in any case gives
        /// Ascending='FALSE'; any other value leaves the default. InternalName Title with direction
        /// false gives &lt;OrderBy&gt;&lt;FieldRef Name='Title'
        /// Ascending='FALSE'/&gt;&lt;/OrderBy&gt;.
        /// </summary>
        private static String buildCamlOrderBy(List<OrderByColumn> orderByColumns)
        {
            StringBuilder fx = new StringBuilder();
            fx.Append("<OrderBy>");
            foreach (OrderByColumn theOrderByColumn in orderByColumns)
            {
                string internalName = theOrderByColumn.spSortField.InternalName;
                string direction = theOrderByColumn.spSortField.Direction;

                if (direction.Equals("False", StringComparison.InvariantCultureIgnoreCase))
                    fx.AppendFormat("<FieldRef Name='{0}' Ascending='FALSE'/>", internalName);
                else
                    fx.AppendFormat("<FieldRef Name='{0}' />", internalName);
            }
            fx.Append("</OrderBy>");
            return fx.ToString();
        }
        /// <summary>
        /// Walks a view's elements recursively and returns the XSL markup for its custom controls.
        /// Groups recurse with themselves as parent, so parent is always the nearest enclosing
        /// group. Query and lookup controls have their query text rewritten first. Each control
        /// then either emits inline markup or an apply-templates call, with its template added to
        /// AttachmentCustomControls or RepeatingCustomControls. Elements that are not custom
        /// controls produce nothing.
        /// </summary>
        private String innerProcessCustomControls(IList<FormElement> elements, DeploymentProfile dp, FormGroup parent)
        {
            StringBuilder sb = new StringBuilder();
            SolutionDeployer sD = new SolutionDeployer();
            Boolean inAzure = false;
            // The azure flag comes from the DeploymentType app setting, compared
            // case-insensitively, and is re-read on every recursive call.
            if (WebConfigurationManager.AppSettings["DeploymentType"] != null)
            {
                inAzure = (WebConfigurationManager.AppSettings["DeploymentType"].ToString().Equals("azure", StringComparison.InvariantCultureIgnoreCase));
            }
            foreach (FormElement fe in elements)
            {
                if (fe is FormGroup)
                {
                    sb.Append(innerProcessCustomControls(((FormGroup)fe).Elements, dp, (FormGroup)fe));
                }
                else if (fe is FormCustomControl)
                {
                    ((FormCustomControl)fe).SolutionName = this.SolutionName;
                    ((FormCustomControl)fe).DeploymentVariants = dp.DeploymentVariants;
                    log.Debug("Processing custom control: " + fe.ToString());
                    if (fe is FormControl_WorkflowParticipant)
                    {
                        ((FormControl_WorkflowParticipant)fe).processdefinitionname = this.ProcessDefinitionName;
                    }
                    else if (fe is FormControl_Query)
                    {
                        FormControl_Query q = ((FormControl_Query)fe);
                        // A query is rewritten only when its source type is "0", its connection is
                        // loaded, the connection is an SP list, and the query text contains
                        // neither "list=" nor "select=". That last test means an already rewritten
                        // query is left as is.
                        if (q.datasourcetype.Equals("0"))
                        {
                            if (dataConnections.ContainsKey(q.datasource))
                            {
                                string orderByPart = string.Empty;
                                DataConnection con = dataConnections[q.datasource];
                                if (con.type.Equals("SPList") && !q.query.Contains("list=") && !q.query.Contains("select="))
                                {
                                    // The original query text becomes the filter. For connection
                                    // Tasks with columns Title and Status and filter x outside
                                    // azure, the result is
                                    // "list=Tasks;select=Title,Status;filter=x".
                                    string filter = q.query;
                                    q.query = "list=" + con.name + ";select=";
                                    bool first = true;
                                    foreach (string spFieldName in con.columns)
                                    {
                                        if (!first)
                                            q.query += ",";
                                        first = false;
                                        q.query += spFieldName;
                                    }

                                    // In azure the filter is first turned into CAML by
                                    // getCamlQuery, using the control's connection string and the
                                    // connection name.
                                    if (inAzure)
                                        q.query = q.query + ";filter=" + sD.getCamlQuery(q.connectionstring, con.name, filter, dp);
                                    else
                                        q.query = q.query + ";filter=" + filter;

                                    // Sort columns add ";OrderBy=" with a CAML OrderBy element.
                                    if (con.orderByColumns.Count > 0)
                                    {
                                        orderByPart = ";OrderBy=" + buildCamlOrderBy(con.orderByColumns);
                                        q.query += orderByPart;
                                    }
                                }

                            }
                        }
                    }
                    else if (fe is FormControl_Lookup)
                    {
                        // In azure a lookup is rewritten only when a SiteUrl_ variant exists for
                        // its data source. The list name defaults to the data source name unless a
                        // ListName_ variant overrides it.
                        if (inAzure)
                        {
                            FormControl_Lookup fcc = ((FormControl_Lookup)fe);
                            string siteUrlVariantId = "SiteUrl_" + fcc.datasourcename;
                            string listNameVariantId = "ListName_" + fcc.datasourcename;
                            if (dp.DeploymentVariants.ContainsKey(siteUrlVariantId))
                            {
                                string siteUrl = dp.DeploymentVariants[siteUrlVariantId].GetValue();
                                string listName = fcc.datasourcename;
                                if (dp.DeploymentVariants.ContainsKey(listNameVariantId))
                                    listName = dp.DeploymentVariants[listNameVariantId].GetValue();
                                string str_searchOperator = fcc.searchoperator;
                                // "=" becomes "==" for the search clause; other operators pass
                                // through.
                                if (str_searchOperator == "=")
                                {
                                    str_searchOperator = "==";
                                }

                                string strSearchClause = string.Empty;
                                // A raw where clause, if present, wins. Otherwise searchcolumn
                                // Title with "=" gives "[Title]==@[theReplacedSearchValue]".
                                if (string.IsNullOrEmpty(fcc.rawwhere) && !string.IsNullOrEmpty(fcc.searchcolumn))
                                    strSearchClause = "[" + fcc.searchcolumn + "]" + str_searchOperator + LOOKUP_SEARCHKEY;
                                else
                                    strSearchClause = fcc.rawwhere;

                                fcc.rawwhere = sD.getCamlQuery(siteUrl, listName, strSearchClause, dp);

                                // The data source must be a loaded connection name here, or the
                                // indexer throws KeyNotFoundException.
                                DataConnection con = dataConnections[fcc.datasourcename];
                                string viewFields = string.Empty;
                                foreach (string spFieldName in con.columns)
                                {
                                    viewFields = viewFields + "<FieldRef Name='" + spFieldName + "'/>";
                                }
                                // The CAML query and one FieldRef per connection column are
                                // wrapped into a View element that replaces rawwhere.
                                var strViewXml = string.Format("<View><Query>{0}</Query><ViewFields>{1}</ViewFields></View>", fcc.rawwhere, viewFields);
                                fcc.rawwhere = strViewXml;
                            }
                        }
                        else
                        {
                            FormControl_Lookup fcc = ((FormControl_Lookup)fe);
                            // Outside azure, the check runs only when any connections are loaded:
                            // an unknown data source then throws, naming the control's label. Sort
                            // columns append HTML-encoded CAML to the existing orderBy.
                            if (dataConnections.Count > 0)
                            {
                                if (dataConnections.ContainsKey(fcc.datasourcename))
                                {
                                    DataConnection con = dataConnections[fcc.datasourcename];
                                    if (con.orderByColumns.Count > 0)
                                    {
                                        fcc.orderBy += HttpUtility.HtmlEncode(buildCamlOrderBy(con.orderByColumns));
                                    }
                                }
                                else
                                {
                                    throw new Exception(
                                        string.Format("Invalid Data Source for lookup control '{0}' in deployment profile.", fcc.label.ToString()));
                                }
                            }
                        }
                    }
                    // Generate the XSL template snippet here.
                    if ((fe is FormControl_Attachment))
                    {
                        // Only the last step of the binding is kept, e.g. "my:File".
                        String matchStr = ((FormCustomControl)fe).binding;
                        String match = matchStr.Substring(matchStr.LastIndexOf("/") + 1);
                        // Skipping "my:myFields".Length + 2 characters removes a leading slash,
                        // "my:myFields" and the next slash. The group binding
                        // "/my:myFields/my:Items" becomes "my:Items", so the match is
                        // "my:Items/my:Repeating_Content/my:File".
                        if (parent != null && parent.repeating)
                            match = parent.grpbinding.Substring("my:myFields".Length + 2) + "/my:Repeating_Content/" + match;

                        // The inline call uses mode _2, and the matching template is appended to
                        // AttachmentCustomControls for the view's XSL.
                        sb.Append("<xsl:apply-templates select=\"" + match + "\" mode=\"_2\" />");
                        AttachmentCustomControls.Append(processAttachmentCustomControl((FormCustomControl)fe, match, parent != null && parent.repeating));
                    }
                    else if (parent != null && parent.repeating)
                    {
                        // A non-attachment control in a repeating group emits an apply-templates
                        // for the group's Repeating_Content, and its row template goes to
                        // RepeatingCustomControls.
                        sb.Append("<xsl:apply-templates select=\"" + parent.grpbinding.Substring("my:myFields".Length + 2) + "/my:Repeating_Content\" mode=\"_2\" />");
                        RepeatingCustomControls.Append(processRepeatingCustomControl((FormCustomControl)fe, parent));
                    }
                    else
                        sb.Append(((FormCustomControl)fe).processCustomControl());
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Derives the view name with the same name-spGroup rule as ProcessForm, so the names
        /// recorded for encrypted fields match the manifest views.
        /// </summary>
        private void CheckIfViewContainsField(ComposerFormView fv, Dictionary<string, List<string>> collEncryptionFieldviews)
        {
            string strViewName = string.IsNullOrEmpty(fv.spGroup) ? fv.name : fv.name + "-" + fv.spGroup;
            innerCheckIfViewContainsField(strViewName, fv.Elements, collEncryptionFieldviews);
        }

        /// <summary>
        /// For each encrypted binding not yet recorded for this view, scans the elements. Groups
        /// are searched by a recursive call that checks all bindings again. A FormControl whose
        /// component binding equals the key adds the view name and stops the scan at this level.
        /// The key list is copied with ToList because the loop assigns into the dictionary, and
        /// doing that while enumerating its Keys would throw.
        /// </summary>
        private void innerCheckIfViewContainsField(string strViewName, IList<FormElement> elements, Dictionary<string, List<string>> collEncryptionFieldviews)
        {
            foreach (var pair in collEncryptionFieldviews.Keys.ToList())
            {
                var views = collEncryptionFieldviews[pair];
                //if view details not already added then search
                if (!views.Contains(strViewName))
                {
                    foreach (FormElement fe in elements)
                    {
                        bool bFound = false;

                        if (fe is FormGroup)
                        {
                            innerCheckIfViewContainsField(strViewName, ((FormGroup)fe).Elements, collEncryptionFieldviews);
                        }
                        else if (fe is FormControl)
                        {
                            FormControl fc = (FormControl)fe;
                            foreach (FormComponent component in fc.Component)
                            {
                                if (component.binding == pair)
                                {
                                    views.Add(strViewName);
                                    bFound = true;
                                    break;
                                }
                            }
                        }

                        if (bFound)
                        {
                            break;
                        }
                    }

                    // views is the same list object that was modified above, so this assignment
                    // stores the list already held.
                    collEncryptionFieldviews[pair] = views;
                }
            }
        }

        /// <summary>
        /// In a repeating group, the attachment is wrapped with the RepeatCustomControl resource,
        /// using the match string as the repeating group path. Otherwise the
        /// AttachmentCustomControl resource is used, with the match string as its match.
        /// </summary>
        private String processAttachmentCustomControl(FormCustomControl fcc, String matchString, Boolean repeating)
        {
            Hashtable ht = new Hashtable();

            if (repeating)
            {
                ht.Add("RepeatingGroup", matchString);
                ht.Add("RepeatingCustomControl", fcc.processCustomControl());
                return Utils.ReplaceKeys(Properties.Resources.RepeatCustomControl, ht);
            }
            else
            {
                ht.Add("AttachmentCustomControl", fcc.processCustomControl());
                ht.Add("AttachmentMatch", matchString);
                return Utils.ReplaceKeys(Properties.Resources.AttachmentCustomControl, ht);
            }
        }

        /// <summary>
        /// Builds the repeating template from the group binding with its "/my:myFields/" part
        /// removed plus "/my:Repeating_Content", the same select path emitted by
        /// innerProcessCustomControls.
        /// </summary>
        private String processRepeatingCustomControl(FormCustomControl fcc, FormGroup parent)
        {
            Hashtable ht = new Hashtable();
            ht.Add("RepeatingCustomControl", fcc.processCustomControl());
            ht.Add("RepeatingGroup", parent.grpbinding.Substring("my:myFields".Length + 2) + "/my:Repeating_Content");
            return Utils.ReplaceKeys(Properties.Resources.RepeatCustomControl, ht);
        }

        /// <summary>
        /// Creates the CAB at the path given in name. Each listed file is read from tmpDir, and the
        /// null target list stores each file under its own name.
        /// </summary>
        private void PackageCAB(string tmpDir, List<String> filesToArchive, String name)
        {
            log.Debug("ENTER: PackageCAB");

            CabInfo xsn = new CabInfo(name);
            xsn.PackFiles(tmpDir, filesToArchive, null);
            log.Debug("EXIT: PackageCAB");
        }
        /// <summary>
        /// Resolves an image source to a file path and returns it. "Upload/" sources are mapped
        /// through Server.MapPath(null) of the current request, and nothing is written for them.
        /// Handler URLs and plain names have their data-URL bytes decoded and written into tmpDir.
        /// Failures are only logged as warnings and the path is still returned, so the caller's
        /// File.Exists check decides whether the image is packaged.
        /// </summary>
        private String getImagePath(String imgSource, String tmpDir, Dictionary<String, String> images)
        {
            if (imgSource.StartsWith("Upload/"))
                return Path.Combine(HttpContext.Current.Server.MapPath(null), imgSource);

            if (imgSource.StartsWith("FileUploader.ashx?"))
            {
                String imgKey = null;
                String name = null;
                // The query is split on '&' and '='. Keys are matched case-insensitively, and
                // parts without exactly one '=' are ignored. For
                // "FileUploader.ashx?imageKey=7&name=logo.png" the file is tmpDir/logo.png, looked
                // up in images by "logo.png".
                String[] param = imgSource.Substring("FileUploader.ashx?".Length).Split('&');
                foreach (String p in param)
                {
                    String[] pv = p.Split('=');
                    if (pv.Length == 2)
                    {
                        if (pv[0].ToLower().Equals("imagekey"))
                            imgKey = pv[1];
                        else if (pv[0].ToLower().Equals("name"))
                            name = pv[1];
                    }
                }
                // imgKey is only checked for presence. If either parameter is missing, the method
                // falls through and returns null.
                if (imgKey != null && name != null)
                {
                    String imgFilePath = Path.Combine(tmpDir, Path.GetFileName(name));
                    try
                    {
                        if (!images.ContainsKey(name))
                            throw new Exception("image name not found: " + name);
                        Byte[] b = Utils.getImageBytesFromDataURL(images[name], new Size(0, 0));
                        if (b == null)
                            throw new Exception("cannot decode image bytes from data for image: " + name);
                        File.WriteAllBytes(imgFilePath, b);
                    }
                    catch (Exception e) { log.Warn(e.Message); }
                    return imgFilePath;
                }
            }
            else
            {
                // Any other source is used directly as the images key and as the file name written
                // into tmpDir.
                String imgFilePath = Path.Combine(tmpDir, Path.GetFileName(imgSource));
                try
                {
                    if (!images.ContainsKey(imgSource))
                        throw new Exception("image name not found: " + imgSource);
                    Byte[] b = Utils.getImageBytesFromDataURL(images[imgSource], new Size(0, 0));
                    if (b == null)
                        throw new Exception("cannot decode image bytes from data for image: " + imgSource);
                    File.WriteAllBytes(imgFilePath, b);
                }
                catch (Exception e) { log.Warn(e.Message); }
                return imgFilePath;
            }
            return null;
        }
    }
}
