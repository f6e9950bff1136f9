/*
 * Turns data-connection settings into XML text for a form package and defines the helper types
 * that package uses. Each connection's values are put into a Hashtable and passed with a resource
 * or adapter template to Utils.ReplaceKeys, which returns the finished XML. For database types,
 * buildSelectStatement first writes a SELECT statement with quoting for the target SQL dialect and
 * then XML-escapes it. The other types hold package data: EncryptedField maps field bindings to
 * view names, FormViewCollection and FormView keep view files and load their XML on demand,
 * FormZombie carries prepared form data, and two IComparer classes give sort orders.
 */
using System;
using MelriTro.SharedInfra.IServices;
using System.Xml;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Collections;
using MelriTro.SharedInfra.Models;
using System.Text;
using MelriTro.SharedInfra.Services;
using Utils = MelriTro.SharedInfra.Services.Utils;
using MelriTro.Workflow.Shared;
using Newtonsoft.Json;
using System.Security;
using MelriTro.WF.Properties;
namespace MelriTro.WF.Services
{
    /// <summary>
    /// FormPackageing Class
    /// </summary>
    partial class FormPackageing : IFormPackageing
    {
        /// <summary>
        /// Starts as null and is not set by anything in this part of the class.
        /// </summary>
        private EncryptedField encryptFields = null;
        public FormPackageing()
        { }

        /// <summary>
        /// Keyed by string; each FormPackageing instance starts with its own empty map.
        /// </summary>
        private Dictionary<string, DataConnection> dataConnections = new Dictionary<string, DataConnection>();

        /// <summary>
        /// Per-instance buffers that start empty when a FormPackageing is created.
        /// </summary>
        StringBuilder RepeatingCustomControls = new StringBuilder();
        StringBuilder AttachmentCustomControls = new StringBuilder();

        /// <summary>
        /// Builds the XML for one data connection by filling Resource.dataConnection. DCLib becomes
        /// the fixed text "dcLib" when the connection names any library and is empty otherwise, so
        /// the template gets only a marker and not the library name. Cached is passed through as
        /// written, or as an empty string when blank.
        /// </summary>
        private string LoadDataConnection(DataConnection dc)
        {
            Hashtable h = new Hashtable();
            // The template gets the current UTC time written by GetColonDateString, so two runs
            // give different output.
            h["ColonDate"] = GetColonDateString(DateTime.UtcNow);
            h["Name"] = Utils.XmlEscape(dc.name);
            if (dc.dcLib != null && dc.dcLib.Trim().Length > 0)
            {
                h["DCLib"] = "dcLib";
            }
            else
            {
                h["DCLib"] = "";
            }
            // The node name is made XML-safe here, while the Name key above uses an escaped form
            // of the same name for text content.
            string nsName = Utils.SafeXmlNodeName(dc.name);
            // Builds one empty sample element with one attribute per column. For name "Orders" and
            // columns Id and Total, with names the helper leaves unchanged, the result is
            // <d:Orders Id="" Total=""/>.
            string fields = "<d:" + nsName;
            foreach (string f in dc.columns)
            {
                // Column names go through SafeXmlNodeName because they become attribute names,
                // which allow fewer characters than attribute values.
                fields += " " + Utils.SafeXmlNodeName(f) + "=\"\"";
            }
            fields += "/>";
            h["Fields"] = fields;
            if (dc.cached != null && dc.cached.Trim().Length > 0)
            {
                h["Cached"] = dc.cached;
            }
            else
            {
                h["Cached"] = "";
            }
            return Utils.ReplaceKeys(Resource.dataConnection, h);
        }

        /// <summary>
        /// Reads each node's inner text as JSON for a DataConnection and joins the XML fragments
        /// from processDataObject in node order. An empty node list gives an empty string.
        /// </summary>
        private string processDataObjects(XmlNodeList theDataConnections, List<string> filesToArchive, string tmpDir, DeploymentProfile dp)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode dcNode in theDataConnections)
            {
                JsonSerializerSettings set = new JsonSerializerSettings();
                // TypeNameHandling.None makes the serializer ignore any $type entries in the JSON,
                // so the text can only produce a plain DataConnection.
                set.TypeNameHandling = TypeNameHandling.None;
                var dc = JsonConvert.DeserializeObject<DataConnection>(dcNode.InnerText, set);
                sb.Append(processDataObject(dc, filesToArchive, tmpDir, null));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Fills Resource.DataObject for one connection. The keys used depend on theDC.type: "ADO"
        /// and "ADORaw" add an Adapter fragment built from ADO_ADAPTER_TEMPLATE, "WINREF" adds
        /// solution, library, app, order and column keys, and any other type gets only the common
        /// keys.
        /// </summary>
        private string processDataObject(DataConnection theDC, List<string> filesToArchive, string tmpDir, DeploymentProfile dp)
        {
            Hashtable h = new Hashtable();
            h["Name"] = Utils.XmlEscape(theDC.name);
            // retrieveOnLoad becomes "yes" or "no" for the template.
            h["InitOnLoad"] = theDC.retrieveOnLoad ? "yes" : "no";
            h["DCLib"] = (theDC.dcLib != null ? theDC.dcLib : "");
            // A null cached value defaults to "no" here, but LoadDataConnection turns the same
            // case into an empty string.
            h["Cached"] = (theDC.cached != null ? theDC.cached : "no");
            h["DcType"] = theDC.type;
            if (theDC.type == "ADO")
            {
                Hashtable h1 = new Hashtable();
                h1["ConnectionName"] = theDC.connectionName;
                h1["Name"] = theDC.name;
                // The statement text comes back already XML-escaped, so the adapter template gets
                // it in a form that can go straight into XML.
                h1["SelectStatement"] = buildSelectStatement(theDC);
                h1["TableName"] = theDC.table;
                h["Adapter"] = Utils.ReplaceKeys(ADO_ADAPTER_TEMPLATE, h1);
            }
            else if (theDC.type == "ADORaw")
            {
                Hashtable h1 = new Hashtable();
                h1["ConnectionName"] = theDC.connectionName;
                h1["Name"] = theDC.name;
                // This branch uses the same adapter template as "ADO", but buildSelectStatement
                // handles "ADORaw" differently: it picks MySQL, Oracle or generic quoting from
                // dc.server.
                h1["SelectStatement"] = buildSelectStatement(theDC);
                h1["TableName"] = theDC.table;
                h["Adapter"] = Utils.ReplaceKeys(ADO_ADAPTER_TEMPLATE, h1);
            }
            else if (theDC.type == "WINREF")
            {
                // WINREF uses no SELECT statement. The template gets the names and a column list
                // instead.
                h["SolutionName"] = theDC.solutionName;
                h["Name"] = theDC.name;
                h["LibName"] = theDC.libraryName;
                h["AppName"] = theDC.appName;
                string cols = string.Empty;
                foreach (string col in theDC.columns)
                {
                    // Joins columns with ",###," as separator. It adds the separator before every
                    // column and then removes the leading one. Columns A and B give
                    // ",###,A,###,B", then "A,###,B".
                    cols = cols + ",###," + col;
                }
                // With no columns the string stays empty and is not cut, which keeps Substring
                // from going past the end.
                if (!string.IsNullOrWhiteSpace(cols))
                {
                    cols = cols.Substring(",###,".Length);
                }
                h["OrderBy"] = theDC.orderColumn;
                h["AllColumns"] = cols;
            }
            return Utils.ReplaceKeys(Resource.DataObject, h);
        }

        /// <summary>
        /// Puts the local machine name in place of every [%WorkstationID%] token. Text without the
        /// token is returned unchanged.
        /// </summary>
        private string replaceConnStringTokens(string s)
        {
            return s.Replace("[%WorkstationID%]", Environment.MachineName);
        }

        /// <summary>
        /// Escapes a name for a double-quoted SQL identifier by doubling each embedded double
        /// quote, so my"col becomes my""col. Null is returned as null.
        /// </summary>
        private static string quoteSqlName(string theName)
        {
            return theName == null ? theName : theName.Replace("\"", "\"\"");
        }

        private static string quoteMySqlName(string theName)
        {
            // Does the same for MySQL backtick identifiers by doubling each backtick, so a`b
            // becomes a``b.
            return theName == null ? theName : theName.Replace("`", "``");
        }

        /// <summary>
        /// Build the Select Statement
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        private string buildSelectStatement(DataConnection dc)
        {
            // The double-quoted ORDER BY clause is built once and added in the "ADO" branch and
            // the non-MySQL branch. The MySQL branch builds its own clause with backticks.
            string order = "";
            if (dc.orderColumn != null && dc.orderColumn.Length > 0) order = " order by \"" + quoteSqlName(dc.orderColumn) + "\"";
            // "ADO" always uses double-quoted identifiers and ignores dc.server. Every other type
            // takes its dialect from the server text.
            if (dc.type.Equals("ADO"))
            {
                string cols = "";
                int ix = 0;

                foreach (string col in dc.columns)
                {
                    if (ix > 0) cols += ",";
                    // Each column is selected under an alias from SafeXmlNodeName, so the result
                    // columns match the XML attribute names from LoadDataConnection. Columns a and
                    // b give "a" as "a","b" as "b".
                    cols += "\"" + quoteSqlName(col) + "\" as \"" + Utils.SafeXmlNodeName(col) + "\"";
                    ix++;
                }
                // Here the table alias is the quoted table name itself, while the other dialects
                // use SafeXmlNodeName for it. SecurityElement.Escape then turns quotes, ampersands
                // and angle brackets into XML entities, so "T" comes out as &quot;T&quot;.
                return (SecurityElement.Escape("SELECT " + cols + " FROM \"" + quoteSqlName(dc.table) + "\" as \"" + quoteSqlName(dc.table) + "\"" + order));
            }
            else
            {
                // Checks the lowercased server text for the substring "mysql" or "oracle".
                // Anything else uses the generic double-quoted form.
                string dbType = dc.server.ToLower();
                string sql = "SELECT ";
                int ix = 0;
                if (dbType.Contains("mysql"))
                {
                    foreach (string col in dc.columns)
                    {
                        if (ix > 0) sql += ",";
                        // MySQL uses backticks for identifiers. Escaping still follows the MySQL
                        // rule, while aliases come from SafeXmlNodeName.
                        sql += "`" + quoteMySqlName(col) + "` as `" + Utils.SafeXmlNodeName(col) + "`";
                        ix++;
                    }
                    sql += " FROM `" + quoteMySqlName(dc.table) + "` as `" + Utils.SafeXmlNodeName(dc.table) + "`";
                    if (dc.orderColumn != null && dc.orderColumn.Length > 0) sql += " order by `" + quoteMySqlName(dc.orderColumn) + "`";
                    return SecurityElement.Escape(sql);
                }
                else
                {
                    foreach (string col in dc.columns)
                    {
                        if (ix > 0) sql += ",";
                        sql += "\"" + quoteSqlName(col) + "\" as \"" + Utils.SafeXmlNodeName(col) + "\"";
                        ix++;
                    }
                    // Oracle gets the table without an alias. The generic form puts "as" plus a
                    // SafeXmlNodeName alias after the table.
                    if (!dbType.Contains("oracle"))
                    {
                        sql += " FROM \"" + quoteSqlName(dc.table) + "\" as \"" + Utils.SafeXmlNodeName(dc.table) + "\"" + order;
                    }
                    else
                    {
                        sql += " FROM \"" + quoteSqlName(dc.table) + "\"" + order;
                    }
                }
                return SecurityElement.Escape(sql);
            }
        }
    }

    /// <summary>
    /// Tracks field bindings chosen for encryption. Each binding maps to a set of view names, kept
    /// as dictionary keys whose value is always true, or to null when it was added without a view.
    /// A separate map holds a default value for each binding.
    /// </summary>
    [Serializable]
    public class EncryptedField
    {
        private Dictionary<string, Dictionary<string, bool>> _encryptFields = new Dictionary<string, Dictionary<string, bool>>();
        private Dictionary<string, string> _encryptFieldsWithDefaultValue = new Dictionary<string, string>();
        /// <summary>
        /// Count, the view queries and GetAllFields all read this map. A binding's presence as a
        /// key is what makes it count.
        /// </summary>
        private Dictionary<string, Dictionary<string, bool>> EncryptedFields 
        {
            get { return _encryptFields; }
            set { _encryptFields = value; }
        }
        /// <summary>
        /// Counts bindings, not binding-and-view pairs, and ignores the default-value map.
        /// </summary>
        public int Count
        {
            get { return EncryptedFields.Count; }
        }
        public Dictionary<string, string> DefaultValueEncryptedFields
        {
            get { return _encryptFieldsWithDefaultValue; }
        }
        /// <summary>
        /// Adds a binding's default value or replaces it, so the last value given for a binding is
        /// the one kept.
        /// </summary>
        public void AddDefaultValueField(string theBinding, string theValue)
        {
            if (_encryptFieldsWithDefaultValue.ContainsKey(theBinding))
            {
                _encryptFieldsWithDefaultValue[theBinding] = theValue;
            }
            else
            {
                _encryptFieldsWithDefaultValue.Add(theBinding, theValue);
            }
        }
        /// <summary>
        /// Adds the binding with no view.
        /// </summary>
        public void AddField(string theFieldBinding)
        {
            AddField(theFieldBinding , string.Empty);
        }
        /// <summary>
        /// An empty or null binding is ignored. For a known binding that has a view set, a
        /// non-empty view name is added to it. Adding the same view twice changes nothing because
        /// it is a dictionary key.
        /// </summary>
        public void AddField(string theFieldBinding, string theViewName)
        {
            if (!string.IsNullOrEmpty(theFieldBinding))
            {
                Dictionary<string, bool> objViews = null;
                if (EncryptedFields.ContainsKey(theFieldBinding))
                {
                    objViews = EncryptedFields[theFieldBinding];
                    if (!string.IsNullOrEmpty(theViewName))
                    {
                        objViews[theViewName] = true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(theViewName))
                    {
                        objViews = new Dictionary<string, bool>();
                        objViews[theViewName] = true;
                        EncryptedFields[theFieldBinding] = objViews;
                    }
                    else
                    {
                        // A new binding with no view is stored with a null set. It still counts in
                        // Count and GetAllFields, but no view query returns it.
                        EncryptedFields[theFieldBinding] = null;
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when no bindings are stored at all, and an empty list when there are
        /// bindings but none lists the view. The order follows the dictionary's enumeration.
        /// </summary>
        public List<string> GetFieldsByViewName(string theViewName, bool returnOnlyFieldName)
        {
            List<string> lstFields = null;
            if (EncryptedFields.Count > 0)
            {
                lstFields = new List<string>();
                if (returnOnlyFieldName == true)
                {
                    foreach (KeyValuePair<string, Dictionary<string, bool>> objvar in EncryptedFields)
                    {
                        if (objvar.Value != null && objvar.Value.ContainsKey(theViewName))
                        {
                            // Keeps only the text after the last "my:", so "/my:group/my:amount"
                            // gives "amount".
                            lstFields.Add(objvar.Key.Substring(objvar.Key.LastIndexOf(@"my:") + 3));
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, Dictionary<string, bool>> objvar in EncryptedFields)
                    {
                        if (objvar.Value != null && objvar.Value.ContainsKey(theViewName))
                        {
                            lstFields.Add(objvar.Key);
                        }
                    }
                }
            }
            return lstFields;
        }
        public List<string> GetFieldsByViewName(string theViewName)
        {
            return GetFieldsByViewName(theViewName, false);
        }
        /// <summary>
        /// Returns null when the binding is unknown, has a null view set or has an empty one.
        /// Otherwise it returns the view names in a new list.
        /// </summary>
        public List<string> GetViewsByBinding(string theBinding)
        {
            List<string> lstViews = null;
            if (EncryptedFields.Count > 0)
            {
                Dictionary<string, bool> objDic = null;
                if (EncryptedFields.ContainsKey(theBinding))
                {
                    objDic = EncryptedFields[theBinding];
                    if (objDic != null && objDic.Count > 0)
                    {
                        lstViews = new List<string>();
                        lstViews.AddRange(objDic.Keys);
                    }
                }   
            }
            return lstViews;
        }
        /// <summary>
        /// Returns null when nothing is stored. Otherwise each binding maps to true, including
        /// bindings with no view.
        /// </summary>
        public Dictionary<string, bool> GetAllFields()
        {
            Dictionary<string, bool> objDicAllFields = null;
            if (EncryptedFields.Count > 0)
            {
                objDicAllFields = new Dictionary<string, bool>();
                foreach (KeyValuePair<string, Dictionary<string, bool>> objvar in EncryptedFields)
                {
                    objDicAllFields.Add(objvar.Key, true);
                }
            }
            return objDicAllFields;
        }
    }
    /// <summary>
    /// A specialized list of form views
    /// </summary>
    public class FormViewCollection
    {
        /// <summary>
        /// Set by the constructor. Nothing in the code here reads these two fields.
        /// </summary>
        private string defaultViewName;
        private SolutionModel solutionModel;
        /// <summary>
        /// The list keeps views in the order they were added and is what enumeration walks. The
        /// table indexes the same views by Viewname.
        /// </summary>
        private ArrayList views = new ArrayList();
        private Hashtable table = new Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="theDefaultViewName"></param>
        /// <param name="theSolutionModel"></param>
        public FormViewCollection(string theDefaultViewName, SolutionModel theSolutionModel)
        {
            defaultViewName = theDefaultViewName;
            solutionModel = theSolutionModel;
        }

        /// <summary>
        /// Adding a second view with an existing Viewname keeps both in the list, but the table
        /// then points at the newer one.
        /// </summary>
        public void AddView(FormView theView)
        {
            views.Add(theView);
            table[theView.Viewname] = theView;
        }
        /// <summary>
        /// Public GetEnumerator lets foreach walk the views in order of adding, even though the
        /// class implements no interface.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return views.GetEnumerator();
        }
    }
    /// <summary>
    /// Holds one view's file name, view name, CSS file and caption. It also caches two XmlDocument
    /// objects read from the version-two and version-six files that Utils.GetViewFilename derives
    /// from the same file name.
    /// </summary>
    public class FormView
    {
        private string filename;
        private string viewname;
        private string cssFilename;
        private string caption;
        /// <summary>
        /// Both stay null until the matching property or Update loads them from disk.
        /// </summary>
        private XmlDocument document;
        private XmlDocument document6;

        /// <summary>
        /// Contructor of Form View
        /// </summary>
        /// <param name="theFilename"></param>
        /// <param name="theViewname"></param>
        /// <param name="theCssFilename"></param>
        /// <param name="strCaption"></param>
        public FormView(string theFilename, string theViewname, string theCssFilename, string strCaption)
        {
            filename = theFilename;
            viewname = theViewname;
            cssFilename = theCssFilename;
            caption = strCaption;
        }
        /// <summary>
        /// The caption is not part of this text.
        /// </summary>
        public string ToString()
        {
            return "File Name: " + filename + ", View Name: " + viewname + ", CSS File Name: " + cssFilename;
        }

        /// <summary>
        /// Property filename
        /// </summary>
        public string Filename
        {
            get
            {
                return filename;
            }
        }

        /// <summary>
        /// Property cssFilename
        /// </summary>
        public string CssFilename
        {
            get
            {
                return cssFilename;
            }
        }

        /// <summary>
        /// Property caption
        /// </summary>
        public string Caption
        {
            get
            {
                return caption;
            }
        }

        /// <summary>
        /// Property viewname
        /// </summary>
        public string Viewname
        {
            get
            { return viewname; }
            set
            { viewname = value; }
        }

        /// <summary>
        /// Reloads both documents from disk at once and replaces any cached copies, including ones
        /// changed in memory but not saved.
        /// </summary>
        public void Update()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Utils.ReadFile(Utils.GetViewFilename(SharedInfra.Models.Consts.VersionNumbers.TWO, filename)));
            document = doc;
            doc = new XmlDocument();
            doc.LoadXml(Utils.ReadFile(Utils.GetViewFilename(SharedInfra.Models.Consts.VersionNumbers.SIX, filename)));
            document6 = doc;
        }
        /// <summary>
        /// Property Document
        /// </summary>
        public XmlDocument Document
        {
            get
            {
                // Loads lazily: the first read parses the version-two file, and later reads return
                // the same object until Update or the setter replaces it.
                if (document == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Utils.ReadFile(Utils.GetViewFilename(SharedInfra.Models.Consts.VersionNumbers.TWO, filename)));
                    document = doc;
                }
                return document;
            }
            set
            {
                // Setting the property both caches the document and writes it to the version-two
                // file at once.
                document = value;
                document.Save(Utils.GetViewFilename(SharedInfra.Models.Consts.VersionNumbers.TWO, filename));
            }
        }

        /// <summary>
        /// Property Document6
        /// </summary>
        public XmlDocument Document6
        {
            get
            {
                // Same lazy loading as Document, but for the version-six file.
                if (document6 == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Utils.ReadFile(Utils.GetViewFilename(SharedInfra.Models.Consts.VersionNumbers.SIX, filename)));
                    document6 = doc;
                }
                return document6;
            }
            set
            {
                // Caches the document and writes it to the version-six file.
                document6 = value;
                document6.Save(Utils.GetViewFilename(SharedInfra.Models.Consts.VersionNumbers.SIX, filename));
            }
        }
    }
    /// <summary>
    /// A serializable bundle of form-building data: control lists, lookup tables, generated
    /// JavaScript text, display flags and settings. All of it is passed in once through the
    /// constructor and read back through getters; commentLength is the only public field and can be
    /// changed.
    /// </summary>
    [Serializable]
    public class FormZombie
    {
        /// <summary>
        /// Stores every argument as given, with no checks or copies, so the bundle shares its lists
        /// and tables with the caller.
        /// </summary>
        public FormZombie(ArrayList theRepeatingSections, string theCalculatedFieldJavascript, string theActionJavascript, string theCustomValidationsJavascript, ArrayList theCurrentUserControls, ArrayList theFormNameControls, ArrayList theAssignmentControls, ArrayList theWorkflowParticipantControls, string theMyPrefix, string[] theNonBlankFields, Hashtable theLookupControls, Hashtable theTalberenLookupControls, string[] theElements, ArrayList theAttachmentControls, Hashtable theCurrencyInfo, ArrayList theFormHierarchyControls, ArrayList theFormDataExchangeControls, ArrayList theCommentControls, ArrayList theQueryControls, string theFieldChangeLookupJavascript, string theFieldChangeTalberenWebServiceJavascript, string theFieldChangeQueryJavascript, string theFieldChangePoolJavascript, bool theShowComments, int theCommentLength, bool theShowAssignments, bool theShowProcesses, bool theShowAttachments, string[] theDependentFields, Hashtable theFields, ArrayList theSharePointUsersControls, ArrayList theFormValidationControls, string theFormValidationJavascript, string theAttachmentValidationJavascript, Hashtable theRepeatingSectionCaptions, ArrayList theSharePointUserMapControls, ArrayList theUrlControls, ArrayList theHistoryControls, string theSolutionVersion, string theTemplateXml, ArrayList theButtonControls, Hashtable theFormCompletionDelegationControl, Hashtable pobjTalberenF4Help, Hashtable pobjTalberenWebServiceLookups, bool pbComposerForm, Hashtable theFieldPacks, EncryptedField pobjEncryptedFields)
        {
            repeatingSections = theRepeatingSections;
            calculatedFieldJavascript = theCalculatedFieldJavascript;
            actionJavascript = theActionJavascript;
            customValidationsJavascript = theCustomValidationsJavascript;
            currentUserControls = theCurrentUserControls;
            formNameControls = theFormNameControls;
            assignmentControls = theAssignmentControls;
            workflowParticipantControls = theWorkflowParticipantControls;
            myPrefix = theMyPrefix;
            nonBlankFields = theNonBlankFields;
            lookupControls = theLookupControls;
            talberenLookupControls = theTalberenLookupControls;
            elements = theElements;
            attachmentControls = theAttachmentControls;
            currencyInfo = theCurrencyInfo;
            formHierarchyControls = theFormHierarchyControls;
            formDataExchangeControls = theFormDataExchangeControls;
            commentControls = theCommentControls;
            queryControls = theQueryControls;

            fieldChangeLookupJavascript = theFieldChangeLookupJavascript;
            fieldChangeTalberenWebServiceJavascript = theFieldChangeTalberenWebServiceJavascript;
            fieldChangeQueryJavascript = theFieldChangeQueryJavascript;
            fieldChangePoolJavascript = theFieldChangePoolJavascript;
            showComments = theShowComments;
            commentLength = theCommentLength;
            showAssignments = theShowAssignments;
            showProcesses = theShowProcesses;
            showAttachments = theShowAttachments;
            dependentFields = theDependentFields;
            fields = theFields;
            sharePointUsersControls = theSharePointUsersControls;
            urlControls = theUrlControls;
            historyControls = theHistoryControls;
            formValidationControls = theFormValidationControls;
            formValidationJavascript = theFormValidationJavascript;
            attachmentValidationJavascript = theAttachmentValidationJavascript;
            repeatingSectionCaptions = theRepeatingSectionCaptions;
            sharePointUserMapControls = theSharePointUserMapControls;
            solutionVersion = theSolutionVersion;
            templateXml = theTemplateXml;
            buttonControls = theButtonControls;
            formCompletionDelegationControl = theFormCompletionDelegationControl;
            objTalberenf4Help = pobjTalberenF4Help;
            isComposerForm = pbComposerForm;
            fieldPacks = theFieldPacks;
            webServiceLookupControls = pobjTalberenWebServiceLookups;
            encryptedFields = pobjEncryptedFields;
        }

        /// <summary>
        /// GetName With Prefix method
        /// </summary>
        /// <param name="theName"></param>
        /// <returns></returns>
        public string GetNameWithPrefix(string theName)
        {
            // Adds myPrefix only to names with no colon. With prefix "my", "amount" becomes
            // "my:amount", while "my:amount" or "x:amount" stays unchanged. A null or empty prefix
            // leaves every name as is.
            string result = theName;
            if (theName.IndexOf(":") == -1)
            {
                if (myPrefix != null && myPrefix.Length > 0)
                {
                    result = myPrefix + ":" + theName;
                }
            }
            return result;
        }

        ArrayList repeatingSections;

        public ArrayList RepeatingSections
        {
            get { return repeatingSections; }
        }

        string calculatedFieldJavascript;
        string actionJavascript;
        string fieldChangeLookupJavascript;
        string fieldChangeTalberenWebServiceJavascript;
        string fieldChangeQueryJavascript;
        string fieldChangePoolJavascript;
        string customValidationsJavascript;
        string formValidationJavascript;
        string attachmentValidationJavascript;

        public string CustomValidationsJavascript
        {
            get { return customValidationsJavascript; }
        }
        ArrayList currentUserControls;
        ArrayList formNameControls;
        ArrayList assignmentControls;
        ArrayList workflowParticipantControls;
        ArrayList attachmentControls;
        ArrayList formHierarchyControls;
        ArrayList formDataExchangeControls;
        ArrayList commentControls;
        ArrayList queryControls;
        ArrayList sharePointUsersControls;
        ArrayList formValidationControls;
        ArrayList sharePointUserMapControls;
        ArrayList urlControls;
        ArrayList historyControls;
        ArrayList buttonControls;
        Hashtable formCompletionDelegationControl;
        Hashtable objTalberenf4Help;
        string myPrefix;
        string[] nonBlankFields;
        string[] elements;
        string[] dependentFields;
        Hashtable lookupControls;
        Hashtable currencyInfo;
        Hashtable webServiceLookupControls;
        Hashtable talberenLookupControls;
        public int commentLength;
        Hashtable fields;
        Hashtable repeatingSectionCaptions;
        string solutionVersion;
        string templateXml;
        Hashtable fieldPacks;
        EncryptedField encryptedFields = null;
        public Hashtable TalberenF4Help
        {
            get { return objTalberenf4Help; }
        }
        public string CalculatedFieldJavascript
        {
            get { return calculatedFieldJavascript; }
        }
        public string ActionJavascript
        {
            get { return actionJavascript; }
        }
        public ArrayList CurrentUserControls
        {
            get { return currentUserControls; }
        }
        public ArrayList FormNameControls
        {
            get { return formNameControls; }
        }
        public ArrayList AssignmentControls
        {
            get { return assignmentControls; }
        }
        public ArrayList WorkflowParticipantControls
        {
            get { return workflowParticipantControls; }
        }
        public string MyPrefix
        {
            get { return myPrefix; }
        }
        public string[] NonBlankFields
        {
            get { return nonBlankFields; }
        }
        public string[] Elements
        {
            get { return elements; }
        }
        public Hashtable LookupControls
        {
            get { return lookupControls; }
        }
        public Hashtable TalberenLookupControls
        {
            get { return talberenLookupControls; }
        }

        public Hashtable CurrencyInfo
        {
            get { return currencyInfo; }
        }
        public ArrayList FormHierarchyControls
        {
            get { return formHierarchyControls; }
        }
        public ArrayList FormDataExchangeControls
        {
            get { return formDataExchangeControls; }
        }
        public ArrayList AttachmentControls
        {
            get { return attachmentControls; }
        }
        public ArrayList HistoryControls
        {
            get { return historyControls; }
        }
        public ArrayList CommentControls
        {
            get { return commentControls; }
        }

        public ArrayList QueryControls
        {
            get { return queryControls; }
        }
        public string FieldChangeLookupJavascript
        {
            get { return fieldChangeLookupJavascript; }
        }
        public string FieldChangeTalberenWebServiceJavascript
        {
            get { return fieldChangeTalberenWebServiceJavascript; }
        }
        public string FieldChangeQueryJavascript
        {
            get { return fieldChangeQueryJavascript; }
        }
        public string FieldChangePoolJavascript
        {
            get { return fieldChangePoolJavascript; }
        }
        /// <summary>
        /// The true starting values are always replaced by the constructor's arguments.
        /// </summary>
        bool showComments = true;
        bool showAssignments = true;
        bool showProcesses = true;
        bool showAttachments = true;

        public bool ShowComments
        {
            get { return showComments; }
        }
        public bool ShowAssignments
        {
            get { return showAssignments; }
        }
        public bool ShowProcesses
        {
            get { return showProcesses; }
        }
        public bool ShowAttachments
        {
            get { return showAttachments; }
        }

        public string[] DependentFields
        {
            get { return dependentFields; }
        }

        public Hashtable Fields
        {
            get { return fields; }
        }

        public ArrayList SharePointUsersControls
        {
            get { return sharePointUsersControls; }
        }

        public ArrayList FormValidationControls
        {
            get { return formValidationControls; }
        }

        public string FormValidationJavascript
        {
            get { return formValidationJavascript; }
        }

        public string AttachmentValidationJavascript
        {
            get { return attachmentValidationJavascript; }
        }

        public Hashtable RepeatingSectionCaptions
        {
            get { return repeatingSectionCaptions; }
        }

        public ArrayList SharePointUserMapControls
        {
            get { return sharePointUserMapControls; }
        }

        public ArrayList UrlControls
        {
            get { return urlControls; }
        }

        public string SolutionVersion
        {
            get { return solutionVersion; }
        }

        public string TemplateXml
        {
            get { return templateXml; }
        }

        public ArrayList ButtonControls
        {
            get { return buttonControls; }
        }
        public Hashtable FormCompletionDelegationControl
        {
            get { return formCompletionDelegationControl; }
        }

        bool isComposerForm = false;
        public bool IsComposerForm
        { get { return isComposerForm; } }


        public Hashtable GetFieldPacks
        {
            get { return fieldPacks; }
        }
        public Hashtable TalberenWebServiceLookupControls
        {
            get { return webServiceLookupControls; }
        }
        public EncryptedField EncryptFields
        {
            get { return encryptedFields; }
        }
    }

    /// <summary>
    /// String comparison
    /// </summary>

    class StringComparer : IComparer
    {
        /// <summary>
        /// Compares strings one character at a time by char code and returns the difference at the
        /// first mismatch, so "b" against "a" gives 1. When one string is a prefix of the other,
        /// the shorter one sorts first: "ab" against "abc" gives -1. Equal strings give 0 at once.
        /// </summary>
        public int Compare(object x, object y)
        {
            string sx = (string)x;
            string sy = (string)y;
            int result = 0;
            if (sx != sy)
            {
                for (int ix = 0, length = Math.Min(sx.Length, sy.Length); ix < length; ix++)
                {
                    char cx = sx[ix];
                    char cy = sy[ix];
                    result = cx - cy;
                    if (result != 0)
                    {
                        break;
                    }
                }
                // A zero result after the loop can only mean the shorter string is a prefix of the
                // longer one, because equal strings were handled before the loop.
                if (result == 0)
                {
                    if (sx.Length < sy.Length)
                    {
                        result = -1;
                    }
                    else
                    {
                        result = 1;
                    }
                }
            }
            return result;
        }
    }
    class OrdinalComparer : IComparer
    {

        /// <summary>
        /// Orders Hashtables by their "Ordinal" entry read as a number, with a missing or empty
        /// entry counted as 0. "3" against "10" gives -7, so ordinals sort by number and not as
        /// text. Non-numeric text makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        public int Compare(object x, object y)
        {
            Hashtable hx = (Hashtable)x;
            Hashtable hy = (Hashtable)y;
            int ix = 0;
            if (hx["Ordinal"] != null && ((string)hx["Ordinal"]).Length > 0) ix = Convert.ToInt32((string)hx["Ordinal"]);
            int iy = 0;
            if (hy["Ordinal"] != null && ((string)hy["Ordinal"]).Length > 0) iy = Convert.ToInt32((string)hy["Ordinal"]);
            return ix - iy;
        }
    }

}
