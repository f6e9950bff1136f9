/*
 * Turns the workflow custom controls in one InfoPath view stylesheet into HTML placeholders and
 * gathers their settings into fields of the partial class. ProcessWorkflowCustomControls first
 * edits the XSL as text to replace three control templates and the participant templates. It then
 * parses the text into an XmlDocument and, for each known control class id, reads every matching
 * object's params into a Hashtable with ProcessCustomControl. After that it removes the objects or
 * swaps them for spans, buttons or placeholders through the Remove/Replace helpers, so each read
 * must come before its removal. Script text for field-change queries and button handlers is built
 * from the collected lists. Last, the document is serialized, participant inputs are rewritten as
 * spans by string edits, and the view file is written back and the view updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Collections;

using MelriTro.SharedInfra.IServices;

using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Services;

using MelriTro.ComposerFormPackager;

using MelriTro.Workflow;
using MelriTro.WF.Common;


namespace MelriTro.WF.Services

{
    partial class FormPackageing : IFormPackageing
    {
        /// <summary>
        /// Reads the view's XSL for the given MSXML version, rewrites it in several passes and
        /// writes it back to the same file. theManifest supplies data source details for query
        /// controls and is passed on to the lookup processors.
        /// </summary>
        private void ProcessWorkflowCustomControls(int theMsxmlVersion, FormView theView, XmlDocument theManifest)
        {
            // Checked at the very end to decide whether the rewritten XSL is written back and the
            // view updated.
            bool dirty = true;
            // GetViewFilename picks the file from theMsxmlVersion and the view's file name; the
            // same call is used for the final write, so the edits land in the file that was read.
            string xsl = MelriTro.SharedInfra.Services.Utils.ReadFile(
                MelriTro.SharedInfra.Services.Utils.GetViewFilename(
                    theMsxmlVersion,
                    theView.Filename));

            #region Process Actial Workflow controls
            // Each of the three calls keeps a template's opening tag and its closing tag but swaps
            // the body for an empty span with a fixed id. A template that is not present leaves
            // the text unchanged. The svcontrolcontainer id is also the id of the span that later
            // replaces the collaboration control object.
            String templateSearch = "<xsl:template match=\"my:ZenteVexProcessControl\"";
            String replaceStr = "<span id=\"svcontrolcontainer\"></span>";
            xsl = ZenteVexControlReplace(xsl, templateSearch, replaceStr);

            templateSearch = "<xsl:template match=\"my:ZenteVexAttachmentControl\"";
            replaceStr = "<span id=\"svattachmentcontainer\"></span>";
            xsl = ZenteVexControlReplace(xsl, templateSearch, replaceStr);

            templateSearch = "<xsl:template match=\"my:ZenteVexProcessSelectionControl\"";
            replaceStr = "<span id=\"svprocessselectioncontainer\"></span>";
            xsl = ZenteVexControlReplace(xsl, templateSearch, replaceStr);
            #endregion

            // The text, with the three templates already replaced, is parsed so that bound
            // elements can be found by XPath with the namespace prefixes (xd, my, xsf) that
            // LoadXmlNamespace registers.
            XmlDocument xmlViewDoc = new XmlDocument();
            xmlViewDoc.LoadXml(xsl);
            XmlNamespaceManager namespaceManager = MelriTro.SharedInfra.Services.Utils.LoadXmlNamespace(xmlViewDoc);

            // The element bound to the comment control gets name and id SVComments. Only the first
            // match is changed.
            XmlNode currentNode = xmlViewDoc.SelectSingleNode("//*[@xd:binding='my:ZenteVexCommentControl']", namespaceManager);
            if (currentNode != null)
            {
                XmlAttribute attr = xmlViewDoc.CreateAttribute("name");
                attr.Value = "SVComments";
                currentNode.Attributes.Append(attr);
                attr = xmlViewDoc.CreateAttribute("id");
                attr.Value = "SVComments";
                currentNode.Attributes.Append(attr);
                // The edited document is handed to the view property that matches the MSXML
                // version: Document6 for MSXML6, Document otherwise.
                if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
                {
                    theView.Document6 = xmlViewDoc;
                }
                else
                {
                    theView.Document = xmlViewDoc;
                }
                xsl = MelriTro.SharedInfra.Services.Utils.ReadFile(MelriTro.SharedInfra.Services.Utils.GetViewFilename(theMsxmlVersion, theView.Filename));
            }
            // Same treatment as the comment control, giving the element bound to the form name
            // control the name and id SVFormName.
            XmlNode formName = xmlViewDoc.SelectSingleNode("//*[@xd:binding='my:ZenteVexFormName']", namespaceManager);
            if (formName != null)
            {
                XmlAttribute attr = xmlViewDoc.CreateAttribute("name");
                attr.Value = "SVFormName";
                formName.Attributes.Append(attr);
                attr = xmlViewDoc.CreateAttribute("id");
                attr.Value = "SVFormName";
                formName.Attributes.Append(attr);
                if (theMsxmlVersion == Constants.eXMLDOCUMENT_MSXML6)
                {
                    theView.Document6 = xmlViewDoc;
                }
                else
                {
                    theView.Document = xmlViewDoc;
                }
                xsl = MelriTro.SharedInfra.Services.Utils.ReadFile(MelriTro.SharedInfra.Services.Utils.GetViewFilename(theMsxmlVersion, theView.Filename));
            }

            XmlDocument xmlTemplateDoc = new XmlDocument();
            // The template document is loaded from the tmpDir and templateFile fields; here it is
            // used only to look up the participant name attribute for each participant template.
            xmlTemplateDoc.Load(System.IO.Path.Combine(tmpDir, templateFile));

            #region Process Workflow Participants
            // The search string has no closing quote, so it matches every template whose match
            // value starts with this name, including ones with a suffix such as
            // my:ZenteVexWorkflowParticipantControl2.
            string searchStr = "<xsl:template match=\"my:ZenteVexWorkflowParticipantControl";
            int index = xsl.IndexOf(searchStr);

            // Each pass replaces one participant template body and moves index past it; the loop
            // ends when no further template is found.
            while (index != -1)
            {
                // Offsets 21 and 23 fall inside the fixed search string, which is 55 characters
                // long. Offset 21 is just past the opening quote of the match value, so path
                // starts at "my:ZenteVex...".
                int nextChar = xsl.IndexOf("\"", index + 23);
                if (nextChar != -1)
                {
                    XmlNode node;
                    string path = xsl.Substring(index + 21, nextChar - (index + 21));
                    // The 37 characters skipped are "my:ZenteVexWorkflowParticipantControl". What
                    // is left is the suffix, which picks the "my:Name" attribute to read.
                    string workflowType = path.Substring(37);

                    // The first '>' after the template start closes the xsl:template opening tag,
                    // which is copied unchanged into the writer.
                    int endOfTag = xsl.IndexOf(">", index);

                    if (endOfTag != -1)
                    {
                        StringWriter writer = new StringWriter();
                        writer.Write(xsl.Substring(0, endOfTag + 1));
                        // The body runs to the next closing xsl:template, and everything from that
                        // tag on is appended after the new span.
                        index = xsl.IndexOf("</xsl:template>", endOfTag);
                        if (index != -1)
                        {
                            XmlNamespaceManager ns = MelriTro.SharedInfra.Services.Utils.LoadXmlNamespace(xmlTemplateDoc);
                            // For a template matching my:ZenteVexWorkflowParticipantControl2, this
                            // looks for //my:ZenteVexWorkflowParticipantControl2 anywhere in the
                            // template document and then reads its my:Name2 attribute.
                            node = xmlTemplateDoc.SelectSingleNode("//" + path, ns);
                            if (node != null)
                            {
                                XmlAttribute nameAttr = (XmlAttribute)node.Attributes["my:Name" + workflowType];
                                if (nameAttr != null)
                                {
                                    // The span id is svworkflowparticipant_ followed by the
                                    // lower-cased GetIdentifier of the participant name. The spans
                                    // built later from each participant control's SwimLane use the
                                    // same scheme, which links the two.
                                    writer.Write("<span id=\"svworkflowparticipant_" + MelriTro.SharedInfra.Services.Utils.GetIdentifier(nameAttr.Value).ToLower() + "\"></span>");
                                    writer.Flush();
                                    // endOfTag is reused as the length of the text up to and
                                    // including the new span, so the next search starts after the
                                    // replaced template and cannot match it again.
                                    endOfTag = writer.ToString().Length;
                                    writer.Write(xsl.Substring(index));
                                    writer.Flush();
                                    xsl = writer.ToString();
                                    dirty = true;
                                    index = xsl.IndexOf(searchStr, endOfTag);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // The text, now including the participant edits, is parsed again, and every DOM step
            // below works on this new document and its namespace manager.
            xmlViewDoc = new XmlDocument();
            xmlViewDoc.LoadXml(xsl);
            namespaceManager = MelriTro.SharedInfra.Services.Utils.LoadXmlNamespace(xmlViewDoc);



            #region Process Current User Control
            // Each control section follows one pattern: a fresh list field, ProcessCustomControl
            // with plain params (copied as written) and XPath params (turned into // paths), then
            // removal of the objects. The read has to come first because it finds the same object
            // elements.
            currentUserControls = new System.Collections.ArrayList();
            string clsid = "7e727713-6520-4870-be28-3efcf87106d9";
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "Autorefresh" },
                new string[] {
                    "UserName",
                    "LoginName",
                    "UserId",
                    "EMail",
                    "CurrentDate",
                    "UserNameOnly",
                    "TaskName",
                    "TaskDescription" },
                myPrefix,
                currentUserControls);
            // Removing after reading leaves no object of this class id in the view, while the
            // settings stay in the list.
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process Form Name control
            formNameControls = new System.Collections.ArrayList();
            clsid = "e847430b-82cd-4881-b1c7-1bddcfd603f1";
            // Form name controls read three plain settings and six field paths; the objects are
            // then removed from the view.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "TemplateName",
                "RunAt",
                "ForceTitleUpdate" },
                new string[] {
                    "FieldName",
                    "UrlFieldName",
                    "FieldDescription",
                    "ProcessDefinitionName",
                    "ProcessDefinitionVersion",
                    "FormDefinitionVersion" },
                myPrefix,
                formNameControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process Assignment controls
            assignmentControls = new System.Collections.ArrayList();
            clsid = "1fad7d73-12a1-4585-bbf9-55c3100c29a1";
            // Assignment controls keep TaskName as written and turn the actor, disposition and
            // date params into // field paths.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "TaskName" },
                new string[] {
                    "ActorName",
                    "ActorEmail",
                    "Disposition",
                    "ActorComment",
                    "DueDate",
                    "CompletionDate",
                    "ProcessDueDate" },
                myPrefix,
                assignmentControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process Workflow Participants controls
            workflowParticipantControls = new System.Collections.ArrayList();
            clsid = "04a9296b-e40b-4e09-836a-4fe85c674f9a";
            // The Pool param of this class id is stored as a string array of paths rather than a
            // single string; see ProcessCustomControl.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "SwimLane",
                "ProcessDefinitionName",
                "AllowNone",
                "UseAt",
                "DisplayType",
                "DeferLoading",
                "ReassignSwimLane",
                "SwimlaneBehavior",
                "CommaSeparated" },
                new string[] {
                    "XPathField",
                    "LoginName",
                    "FullName",
                    "Email",
                    "Pool" },
                myPrefix,
                workflowParticipantControls);

            // SwimlaneBehavior is forced to "0" for every participant control whose UseAt is not
            // exactly "-1". A missing UseAt is null, which also differs from "-1", so that control
            // is changed too.
            IEnumerator workflowParticipantControlsEnumerator = workflowParticipantControls.GetEnumerator();
            while (workflowParticipantControlsEnumerator.MoveNext())
            {
                Hashtable htControl = (Hashtable)workflowParticipantControlsEnumerator.Current;
                if ((string)htControl["UseAt"] != "-1")
                {
                    htControl["SwimlaneBehavior"] = "0";
                }
            }


            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            // Runs after the SwimlaneBehavior adjustment and after the objects are gone, so it
            // sees only the adjusted settings in the list.
            ProcessWorkflowParticipantControls(workflowParticipantControls);

            #region Process Workflow Collaboration control (ZenteVexProcessControl)
            // Defaults that stay in effect when the view has no collaboration control or a setting
            // is not exactly "0".
            includeComments = true;
            includeAssignments = true;
            includeProcesses = true;
            includeAttachments = true;
            commentLength = 4000;
            clsid = "ddb6e2ec-9889-4d20-9f7e-e43921619240";
            // Because this span already carries an id, ReplaceCustomControlObjects adds no
            // generated id or index to its copies.
            currentNode = xmlViewDoc.CreateElement("span");
            XmlAttribute idAttr = xmlViewDoc.CreateAttribute("id");
            idAttr.Value = "svcontrolcontainer";
            currentNode.Attributes.Append(idAttr);

            ArrayList collabControlList = new ArrayList();
            // With no XPath param names, only the five plain settings and the binding are
            // collected.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "IncludeComment",
                "IncludeAssignments",
                "IncludeProcesses",
                "IncludeAttachments",
                "CommentLength" },
                null,
                myPrefix,
                collabControlList);
            // Only the first collaboration control's settings are used; any further ones are still
            // replaced by spans below.
            if (collabControlList.Count > 0)
            {
                Hashtable controlTable = (Hashtable)collabControlList[0];
                // Only an exact "0" turns a feature off; a missing param reads as null and leaves
                // the default true.
                if ((string)controlTable["IncludeComment"] == "0")
                {
                    includeComments = false;
                }
                if ((string)controlTable["IncludeAssignments"] == "0")
                {
                    includeAssignments = false;
                }
                if ((string)controlTable["IncludeProcesses"] == "0")
                {
                    includeProcesses = false;
                }
                if ((string)controlTable["IncludeProcesses"] == "0")
                {
                    includeProcesses = false;
                }
                if ((string)controlTable["IncludeAttachments"] == "0")
                {
                    includeAttachments = false;
                }
                // Examples: "2000" gives 2000 and "" gives 4000. A missing param is null, which is
                // not "4000" and not empty, and Convert.ToInt32 on a null object gives 0.
                if ((string)controlTable["CommentLength"] != "4000")
                {
                    if ((string)controlTable["CommentLength"] == String.Empty)
                    {
                        commentLength = 4000;
                    }
                    else
                    {
                        commentLength = Convert.ToInt32(controlTable["CommentLength"]);
                    }
                }
            }
            // Every collaboration object is replaced by its own copy of the svcontrolcontainer
            // span.
            ReplaceCustomControlObjects(xmlViewDoc, namespaceManager, clsid, currentNode, null, null);
            #endregion

            #region Process Attachment control (ZenteVexAttachmentControl)
            // attachmentControls has to be filled before ReplaceCustomControlObjects runs, because
            // the attachment branch there reads this list by position.
            attachmentControls = new System.Collections.ArrayList();
            clsid = "6606da2d-bf4a-44fd-8dc5-30419cad4022";
            // The span has no id here, so ReplaceCustomControlObjects gives it a generated id,
            // index and binding.
            currentNode = xmlViewDoc.CreateElement("span");
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "AllowUpload",
                "AllowReplacement",
                "AllowDeletion",
                "HideExisting",
                "RequireReview",
                "Minimum",
                "Maximum",
                "Message",
                "IncludeInline",
                "InlineWidth",
                "InlineHeight",
                "Target" },
                null,
                myPrefix,
                attachmentControls);
            ReplaceCustomControlObjects(xmlViewDoc, namespaceManager, clsid, currentNode, null, null);
            #endregion

            // Runs on the collected attachment settings after the objects have been replaced.
            ProcessAttachmentValidationJavascript(attachmentControls);

            // These four processors work on the same view document and manifest, after attachments
            // are handled and before the sections below.
            ProcessLookupControls(xmlViewDoc, namespaceManager, theView, myPrefix, theManifest);
            ProcessTalberenF4Help(xmlViewDoc, namespaceManager, theView, myPrefix, theManifest);
            ProcessTalberenWebServiceControls(xmlViewDoc, namespaceManager, theView, myPrefix, theManifest);
            ProcessTalberenWebServiceLookupControls(xmlViewDoc, namespaceManager, theView, myPrefix, theManifest);

            #region Process FormHierarchy control (ZenteVexFormHierarchyControl)
            clsid = "b2f90dda-f8b7-4cb1-8b37-84bcc121b79b";
            // Objects with this class id are removed without reading any params.
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process DataVisualization (ZenteVexDataVisualizationControl)
            historyControls = new System.Collections.ArrayList();
            clsid = "b6cc729b-5a30-43db-931e-289d50f55e1b";
            currentNode = xmlViewDoc.CreateElement("span");
            // The settings list is filled before the replace call below, which needs it for the
            // per-item modifier.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "HistoryType",
                "GraphicType",
                "HighlightActiveTask",
                "HistoryInTooltips",
                "HistoryInLightBox",
                "GraphicWidth",
                "GraphicHeight",
                "ImageUrl" },
                null,
                myPrefix,
                historyControls);
            // Each clone is passed to the history modifier with the settings at the same index in
            // historyControls. This works because both calls select this class id's objects in the
            // same document order.
            ReplaceCustomControlObjects(xmlViewDoc, namespaceManager, clsid, currentNode, historyControls, new CustomControlObjectReplacementModifierHistoryImpl());
            #endregion

            #region Process FormHierarchy control (ZenteVexFormHierarchyControl)
            formHierarchyControls = new System.Collections.ArrayList();
            clsid = "8bfba442-5af0-4487-836a-a400b9c749c9";
            currentNode = xmlViewDoc.CreateElement("span");
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "InheritanceLabel",
                "FormName",
                "ShowParent",
                "NewWindow" },
                null,
                myPrefix,
                formHierarchyControls);
            // These spans have no id, so each gets id set to the class id and an index attribute
            // counting 0, 1, 2 in document order.
            ReplaceCustomControlObjects(xmlViewDoc, namespaceManager, clsid, currentNode, null, null);
            #endregion

            #region Process FormDataExchange control (ZenteVexFormDataExchange)
            formDataExchangeControls = new System.Collections.ArrayList();
            clsid = "334099cb-c4a0-451a-b3bf-0ea681742bf9";
            // Push and Pull are read as plain settings; the objects are then removed.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "Push",
                "Pull" },
                null,
                myPrefix,
                formDataExchangeControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process SharePointUsers control (ZenteVexSPUserSelectionControl)
            sharePointUsersControls = new System.Collections.ArrayList();
            clsid = "d7cf1a5f-5926-479a-af31-ba0fdcf38a9e";
            // Site settings are kept as written, and the four user field names become // paths.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "Site",
                "SiteGroups" },
                new string[] {
                    "LoginName",
                    "FullName",
                    "Email",
                    "GroupName" },
                myPrefix,
                sharePointUsersControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process SharePointUserMaps control (ZenteVexSPUserMappingControl)
            sharePointUserMapControls = new System.Collections.ArrayList();
            clsid = "01a5f39c-4425-4fc8-8016-ae228997823b";
            // The empty plain-name array means each entry holds only the binding and the four
            // XPath settings.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] { }, new string[] {
                "LoginNameXPath",
                "FullNameXPath",
                "EmailXPath",
                "SourceXPath" },
                myPrefix,
                sharePointUserMapControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process URL control (ZenteVexURLControl)
            urlControls = new System.Collections.ArrayList();
            clsid = "8afb5479-fefb-482e-8419-bbeb6881d068";
            // Link, text and result params are field paths; NewWindow and ShowInline are kept as
            // written.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "NewWindow",
                "ShowInline" },
                new string[] {
                    "Link",
                    "Text",
                    "Result",
                    "DataFile",
                    "SupportingDocuments" },
                myPrefix,
                urlControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process FormCompletionDelegation control (ZenteVexFormCompletionDelegationControl)
            formCompletionDelegationControls = new System.Collections.ArrayList();
            clsid = "e0b3455c-f10f-403f-bd92-116f49d77972";
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "UseAt" },
                new string[] {
                    "XPathLocation" },
                myPrefix,
                formCompletionDelegationControls);
            // Only the first delegation control's UseAt decides. Missing or "0" replaces all such
            // objects with the svformcompletiondelegateplaceholder span; any other value removes
            // them. With no controls in the list, there are no objects to handle.
            if (formCompletionDelegationControls.Count > 0)
            {
                Hashtable controlTable = (Hashtable)formCompletionDelegationControls[0];
                if (controlTable["UseAt"] == null || (string)controlTable["UseAt"] == "0")
                {
                    currentNode = xmlViewDoc.CreateElement("span");
                    idAttr = xmlViewDoc.CreateAttribute("id");
                    idAttr.Value = "svformcompletiondelegateplaceholder";
                    currentNode.Attributes.Append(idAttr);
                    ReplaceCustomControlObjects(xmlViewDoc, namespaceManager, clsid, currentNode, null, null);
                }
                else
                {
                    RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
                }
            }
            #endregion

            #region Process Comment control (ZenteVexCommentControl)
            commentControls = new System.Collections.ArrayList();
            clsid = "490a56f4-19f0-480e-a5a0-858755288bca";
            // CommentXPath is turned into a // path here, and the loop near the end uses it to
            // name the bound view element.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "AutoClearAtBegin",
                "AutoClearAtEnd" },
                new string[] {
                    "CommentXPath" },
                myPrefix,
                commentControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion

            #region Process FormValidation Control (ZenteVexFormValidationControl)
            formValidationControls = new System.Collections.ArrayList();
            clsid = "9ee2ac61-87c8-4e83-9808-a33465aafad9";
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "RegExp0",
                "RegExp1",
                "RegExp2",
                "RegExpMessage0",
                "RegExpMessage1",
                "RegExpMessage2",
                "Comparison0",
                "Comparison1",
                "Comparison2",
                "ComparisonMessage0",
                "ComparisonMessage1",
                "ComparisonMessage2",
                "Assembly",
                "Class",
                "Ordinal" },
                new string[]{
                    "Field0",
                    "Field1",
                    "Field2",
                    "Field10",
                    "Field11",
                    "Field12",
                    "Field20",
                    "Field21",
                    "Field22" },
                myPrefix,
                formValidationControls);
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            // The validation list is sorted with OrdinalComparer after removal, so
            // ProcessFormValidationControls receives the entries in that order rather than in
            // document order.
            formValidationControls.Sort(new OrdinalComparer());
            ProcessFormValidationControls(formValidationControls);
            #endregion

            #region Process Query control (ZenteVexQueryControl)
            queryControls = new System.Collections.ArrayList();
            clsid = "33a212aa-f5f1-4097-a9db-6ae9e265b03f";
            // UserProfileNameField and ChangeField become // paths. The other params, including
            // the data source name and query text, are kept as written.
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "DataSourceType",
                "DataSource",
                "ConnectionString",
                "Query",
                "Ordinal",
                "RunAt",
                "SetFields",
                "UserId",
                "Password",
                "PortalRoot",
                "Append",
                "ClearWhenEmpty",
                "EmptyMessage" },
                new string[] {
                    "UserProfileNameField",
                    "ChangeField" },
                myPrefix,
                queryControls);
            IEnumerator queryControlsEnumerator = queryControls.GetEnumerator();
            while (queryControlsEnumerator.MoveNext())
            {
                Hashtable htControl = (Hashtable)queryControlsEnumerator.Current;
                if (htControl["SetFields"] != null)
                {
                    // SetFields is rewritten by ProcessFieldSetValues using the form's namespace
                    // prefix; a control without that param keeps no entry.
                    htControl["SetFields"] = MelriTro.SharedInfra.Services.Utils.ProcessFieldSetValues((string)htControl["SetFields"], myPrefix);
                }
                if (htControl["DataSource"] != null && ((string)htControl["DataSource"]).Length > 0)
                {
                    XmlNamespaceManager ns = MelriTro.SharedInfra.Services.Utils.LoadXmlNamespace(theManifest);
                    // The DataSource value is placed inside the XPath string literal to find the
                    // manifest dataObject with that name.
                    XmlNode dataSourceNode = theManifest.SelectSingleNode("//xsf:dataObject[@name='" + (string)htControl["DataSource"] + "']", ns);
                    if (dataSourceNode != null)
                    {
                        // For an ADO adapter, only a non-empty connectionString is copied into
                        // DataSourceConnectionString.
                        XmlNode queryNode = dataSourceNode.SelectSingleNode("xsf:query/xsf:adoAdapter", ns);
                        if (queryNode != null)
                        {
                            if (queryNode.Attributes["connectionString"] != null && queryNode.Attributes["connectionString"].Value != null)
                            {
                                string connectionString = queryNode.Attributes["connectionString"].Value;
                                if (!string.IsNullOrEmpty(connectionString))
                                {
                                    htControl["DataSourceConnectionString"] = connectionString;
                                }
                            }
                        }
                        else
                        {
                            // For a reference data adapter, the base URL and both ids are copied.
                            // refObjId "42" becomes 42, and a value that does not parse as long
                            // becomes -1. The ids are stored as boxed long values, not strings.
                            queryNode = dataSourceNode.SelectSingleNode("xsf:query/xsf:refDataAdapter", ns);
                            if (queryNode != null)
                            {
                                long longValue;
                                string baseUrl = queryNode.Attributes["baseUrl"].Value;
                                if (!long.TryParse(queryNode.Attributes["refObjId"].Value, out longValue))
                                {
                                    longValue = -1;
                                }
                                long viewValue;
                                if (!long.TryParse(queryNode.Attributes["viewId"].Value, out viewValue))
                                {
                                    viewValue = -1;
                                }

                                htControl["RefDataBaseUrl"] = baseUrl;
                                htControl["RefObjId"] = longValue;
                                htControl["ViewId"] = viewValue;
                            }
                        }
                    }
                }
            }
            // Sorting first makes the script array below follow OrdinalComparer order, which also
            // decides which control wins when two share a ChangeField.
            queryControls.Sort(new OrdinalComparer());
            // now use the query controls to generate the javascript required for field change queries
            StringWriter stringWriter = new StringWriter();
            // Example result for one RunAt "2" control with ChangeField "//my:Amount" and binding
            // my:Q1: the first line declares the variable, then '[', then a tab and { path:
            // 'my:Amount', controlBinding: 'my:Q1' }, then a blank-terminated line, then '];'.
            stringWriter.WriteLine("var SVFormInternalFieldChangeQueries =");
            stringWriter.WriteLine("[");
            bool needsComma = false;
            Hashtable htBindings = new Hashtable();
            queryControlsEnumerator = queryControls.GetEnumerator();
            while (queryControlsEnumerator.MoveNext())
            {
                Hashtable htControl = (Hashtable)queryControlsEnumerator.Current;
                // Only controls with RunAt exactly "2" produce entries; other run modes get none.
                if ((string)htControl["RunAt"] == "2")
                {
                    string changeField = (string)htControl["ChangeField"];
                    // The duplicate check uses the ChangeField path before the leading // is
                    // stripped, so a second control on the same field is skipped and the first in
                    // sorted order is kept.
                    if (!String.IsNullOrEmpty(changeField) && htBindings[changeField] == null)
                    {
                        htBindings[changeField] = 1;
                        if (changeField.StartsWith("//"))
                        {
                            changeField = changeField.Substring(2);
                        }
                        // The comma goes before every entry except the first, so the array never
                        // ends with a trailing comma.
                        if (needsComma)
                        {
                            stringWriter.WriteLine(",");
                        }
                        // InfoPath 2010 throws a Javascript error, "E_FAIL", when the control is accessed
                        // from a field change event.  As a workaround, the control binding is used instead.
                        stringWriter.Write("\t{ path: '" + changeField + "', controlBinding: '" + (string)htControl["xd:binding"] + "' }");
                        needsComma = true;
                    }
                }
            }
            // Ends the line of the last entry, or leaves an empty line when no entry was written.
            stringWriter.WriteLine("");
            stringWriter.WriteLine("];");
            stringWriter.Close();
            // The finished script is kept in a field of the partial class, and the query objects
            // are then removed from the view.
            fieldChangeQueryJavascript = stringWriter.ToString();
            RemoveCustomControlObjects(xmlViewDoc, namespaceManager, clsid);
            #endregion



            #region Process Custom Action Button Controls
            ArrayList customButtonControlList = new ArrayList();
            clsid = "d1f2c171-1545-45b6-aa04-c21809b55da3";
            ProcessCustomControl(xmlViewDoc, namespaceManager, clsid, new string[] {
                "ButtonLabel",
                "SubmitType",
                "SetActions" },
                null,
                myPrefix,
                customButtonControlList);
            // buttonList refers to the same list object, so the ButtonId values added in the loop
            // below can be seen through it.
            buttonList = customButtonControlList;
            IEnumerator enumer = customButtonControlList.GetEnumerator();
            while (enumer.MoveNext())
            {
                Hashtable control = (Hashtable)enumer.Current;
                // SetActions, binding, label and submit type are joined in that order, skipping
                // any that are null, and GetUniqueIdentifier of the result becomes the ButtonId.
                string actionToBeConcat = "";
                if (((string)control["SetActions"]) != null)
                {
                    actionToBeConcat += (string)control["SetActions"];
                }
                if (((string)control["xd:binding"]) != null)
                {
                    actionToBeConcat += (string)control["xd:binding"];
                }
                if (((string)control["ButtonLabel"]) != null)
                {
                    actionToBeConcat += (string)control["ButtonLabel"];
                }
                if (((string)control["SubmitType"]) != null)
                {
                    actionToBeConcat += (string)control["SubmitType"];
                }
                string buttonId = MelriTro.SharedInfra.Services.Utils.GetUniqueIdentifier(actionToBeConcat);
                control["ButtonId"] = buttonId;
                // SafeToString converts the three settings for use as text below; the submit type
                // is written unquoted into the onclick call.
                string btnLabel = MelriTro.Workflow.SVUtility.SafeToString(((string)control["ButtonLabel"]));
                string submitType = MelriTro.Workflow.SVUtility.SafeToString(((string)control["SubmitType"]));
                string setActions = MelriTro.Workflow.SVUtility.SafeToString(((string)control["SetActions"]));
                ArrayList actions = new ArrayList();
                if (!String.IsNullOrEmpty(setActions))
                {
                    // Actions are separated by commas. A piece with no '=' or with '=' as its
                    // first character is dropped.
                    string[] splitActions = setActions.Split(new char[] { ',' });
                    for (int i = 0; i < splitActions.Length; i++)
                    {
                        string action = splitActions[i];
                        int equalIndex = action.IndexOf("=");
                        if (equalIndex > 0)
                        {
                            string leftSide = action.Substring(0, equalIndex);
                            string rightSide = action.Substring(equalIndex + 1);
                            // For submit types "6" and "7", both sides are kept exactly as typed.
                            // For others, with prefix my: "Status=Approved" gives //my:Status and
                            // //my:Approved, while Status="Approved" gives //my:Status and the
                            // literal Approved.
                            if ((!submitType.Equals("6")) && (!submitType.Equals("7")))
                            {
                                if (!leftSide.StartsWith("/")) // xpath
                                {
                                    if (leftSide.IndexOf(":") == -1) // The left side must always be an xml path (must have a namespace prefix)
                                    {
                                        leftSide = myPrefix + ":" + leftSide; // substitute our namespace prefix
                                    }
                                    leftSide = "//" + leftSide; // xpath starts with a / 
                                }
                                // A leading quote marks a literal value; the quotes are stripped
                                // and no path is built.
                                if (rightSide.StartsWith("\""))
                                {
                                    rightSide = rightSide.Substring(1);
                                    if (rightSide.EndsWith("\""))
                                    {
                                        rightSide = rightSide.Substring(0, rightSide.Length - 1);
                                    }
                                }
                                else if (!rightSide.StartsWith("/"))
                                {
                                    if (rightSide.IndexOf(":") == -1)
                                    {
                                        rightSide = myPrefix + ":" + rightSide;
                                    }
                                    rightSide = "//" + rightSide;
                                }
                            }
                            // actions is a flat list in which target and value alternate, and the
                            // pairs are passed to the script function in that order.
                            actions.Add(leftSide);
                            actions.Add(rightSide);
                        }
                    }
                }

                XmlNode buttonNode = xmlViewDoc.CreateElement("input");
                XmlAttribute buttonAttribute = xmlViewDoc.CreateAttribute("type");
                buttonAttribute.Value = "button";
                buttonNode.Attributes.Append(buttonAttribute);

                buttonAttribute = xmlViewDoc.CreateAttribute("onclick");
                StringWriter attributeWriter = new StringWriter();
                // Example onclick:
                // javascript:SVFormDoSetActionsAndSubmit(1,'<ButtonId>','//my:Status','Approved');
                // with each action passed through ScriptEncode and wrapped in single quotes.
                attributeWriter.Write("javascript:SVFormDoSetActionsAndSubmit(");
                attributeWriter.Write(submitType);
                attributeWriter.Write(",'");
                attributeWriter.Write(buttonId);
                attributeWriter.Write("'");
                int i2, i3;
                for (i2 = 0, i3 = actions.Count; i2 < i3; i2++)
                {
                    attributeWriter.Write(",'");
                    attributeWriter.Write(MelriTro.SharedInfra.Services.Utils.ScriptEncode((string)actions[i2]));
                    attributeWriter.Write("'");
                }
                attributeWriter.Write(");");
                attributeWriter.Close();
                buttonAttribute.Value = attributeWriter.ToString();
                buttonNode.Attributes.Append(buttonAttribute);
                buttonAttribute = xmlViewDoc.CreateAttribute("onmousedown");
                buttonAttribute.Value = "javascript:SVFormInternalOnMouseDown(this)";
                buttonNode.Attributes.Append(buttonAttribute);

                buttonAttribute = xmlViewDoc.CreateAttribute("id");
                // The id comes from the label, so two buttons with the same label get the same id.
                buttonAttribute.Value = "SVCC_" + btnLabel;
                buttonNode.Attributes.Append(buttonAttribute);

                buttonAttribute = xmlViewDoc.CreateAttribute("value");
                buttonAttribute.Value = btnLabel;
                buttonNode.Attributes.Append(buttonAttribute);

                // The object is found by its binding rather than its class id, and only the first
                // object with that binding is replaced, by a copy of buttonNode.
                ReplaceCustomControlObject(xmlViewDoc, namespaceManager, (string)control["xd:binding"], buttonNode);
            }
            #endregion

            // Each comment control marks the view element bound to its comment field with name
            // SVComments, creating the attribute if it is absent.
            for (int i = 0; i < commentControls.Count; i++)
            {
                Hashtable commentControl = (Hashtable)commentControls[i];
                string xPath = (string)commentControl["CommentXPath"];
                if (xPath != null)
                {
                    // CommentXPath was already turned into a path, so "//my:Comment" becomes
                    // "my:Comment", and "/my:root/my:Comment" keeps only its last step,
                    // "my:Comment".
                    if (xPath.StartsWith("//"))
                    {
                        xPath = xPath.Substring(2);
                    }
                    else if (xPath.StartsWith("/"))
                    {
                        int slashIndex = xPath.LastIndexOf("/");
                        if (slashIndex != -1)
                        {
                            xPath = xPath.Substring(slashIndex + 1);
                        }
                    }
                    XmlNode xmlNode = xmlViewDoc.SelectSingleNode("//*[@xd:binding='" + xPath + "']", namespaceManager);
                    if (xmlNode != null)
                    {
                        XmlAttribute attribute = xmlNode.Attributes["name"];
                        if (attribute == null)
                        {
                            attribute = xmlViewDoc.CreateAttribute("name");
                            xmlNode.Attributes.Append(attribute);
                        }
                        attribute.Value = "SVComments";
                    }
                }
            }
            // The document is serialized back to text because the participant step below edits the
            // markup directly.
            xsl = MelriTro.SharedInfra.Services.Utils.GetString(xmlViewDoc);

            // Each participant control with UseAt other than "-1" and with XPathField, SwimLane
            // and ProcessDefinitionName set turns its bound text input into the participant span.
            for (int i = 0; i < workflowParticipantControls.Count; i++)
            {
                Hashtable workflowParticipantControl = (Hashtable)workflowParticipantControls[i];
                string xPathField = (string)workflowParticipantControl["XPathField"];
                string swimLane = (string)workflowParticipantControl["SwimLane"];
                string processDefinitionName = (string)workflowParticipantControl["ProcessDefinitionName"];
                // Begin/End/All control
                if ((string)workflowParticipantControl["UseAt"] != "-1")
                {
                    if (!String.IsNullOrEmpty(xPathField) && !String.IsNullOrEmpty(swimLane) && !String.IsNullOrEmpty(processDefinitionName))
                    {
                        // Only the last path step is kept. It must match an xd:binding on an
                        // &lt;input&gt; that has an explicit "</input>". If no such element
                        // exists, the method throws.
                        index = xPathField.LastIndexOf(@"/");
                        if (index != -1)
                        {
                            xPathField = xPathField.Substring(index + 1);
                        }
                        // The span start has no closing '>', so it takes over the rest of the
                        // input's attributes when it replaces the six characters of "<input".
                        string spanStart = "<span id=\"svworkflowparticipant_" + MelriTro.SharedInfra.Services.Utils.GetIdentifier(swimLane).ToLower() + "\"";
                        searchStr = "xd:binding=\"" + xPathField + "\"";
                        index = xsl.IndexOf(searchStr);
                        if (index != -1)
                        {
                            // tagStart is the '<' of the element that holds the binding attribute;
                            // the check below requires this element to be an input.
                            int tagStart = xsl.Substring(0, index).LastIndexOf("<");
                            index = xsl.IndexOf("</input>", index);
                            if (index == -1 || !xsl.Substring(tagStart).StartsWith("<input"))
                            {
                                string message = string.Format("Invalid Workflow Participant Control: the control must point to an existing text field in the same view.  A control in the view '{0}' points to '{1}' that does not have a corresponding text input field in the view.", theView.Viewname, xPathField);
                                throw new Exception(message);
                            }
                            // turn the input into a span carrying the participant id
                            xsl = xsl.Substring(0, tagStart) + spanStart + xsl.Substring(tagStart + 6);
                            // After the prefix change the closing input tag has moved, so it is
                            // found again from tagStart and its eight characters are replaced with
                            // "</span>".
                            index = xsl.IndexOf("</input>", tagStart);
                            xsl = xsl.Substring(0, index) + "</span>" + xsl.Substring(index + 8);
                            // The binding attribute text is searched again because its position
                            // shifted, and then it is removed from the new span.
                            index = xsl.IndexOf(searchStr);
                            xsl = xsl.Substring(0, index) + xsl.Substring(index + searchStr.Length);
                            // The first class="xdTextBox" at or after tagStart is removed, so the
                            // new span does not carry the text box styling.
                            searchStr = "class=\"xdTextBox\"";
                            index = xsl.IndexOf(searchStr, tagStart);
                            if (index != -1)
                            {
                                xsl = xsl.Substring(0, index) + xsl.Substring(index + searchStr.Length);
                            }
                            dirty = true;
                        }
                    }
                }
            }

            // Writes the final text to the same view file that was read, then calls the view's
            // Update.
            if (dirty)
            {
                MelriTro.SharedInfra.Services.Utils.WriteFile(MelriTro.SharedInfra.Services.Utils.GetViewFilename(theMsxmlVersion, theView.Filename), xsl);
                theView.Update();
            }
        }

        /// <summary>
        /// Keeps the first template matching theSearch up to its opening tag's '&gt;', inserts
        /// theReplace, then keeps the text from the next closing xsl:template onward. For example,
        /// a template with a process control body becomes its opening tag, the empty span and the
        /// closing tag. If there is no match or either end is missing, the input is returned
        /// unchanged.
        /// </summary>
        private string ZenteVexControlReplace(string theXslContents, string theSearch, string theReplace)
        {
            int index = theXslContents.IndexOf(theSearch);
            if (index != -1)
            {
                int endOfTag = theXslContents.IndexOf(">", index);
                if (endOfTag != -1)
                {
                    StringWriter writer = new StringWriter();
                    writer.Write(theXslContents.Substring(0, endOfTag + 1));
                    index = theXslContents.IndexOf("</xsl:template>", endOfTag);
                    if (index != -1)
                    {
                        writer.Write(theReplace);
                        writer.Write(theXslContents.Substring(index));
                        writer.Flush();
                        theXslContents = writer.ToString();
                    }
                }
            }
            return theXslContents;
        }

        /// <summary>
        /// Adds one Hashtable to theList for every object element whose classid is "clsid:" plus
        /// theClsId, in document order. A key is added only for params that are present, so a
        /// missing param reads as null in later lookups.
        /// </summary>
        private void ProcessCustomControl(
            XmlDocument theXmlDocument,
            XmlNamespaceManager theManager,
            string theClsId,
            string[] theParamNames,
            string[] theXPathParamNames,
            string theXmlPrefix,
            System.Collections.ArrayList theList)
        {
            XmlNodeList nodes = theXmlDocument.SelectNodes("//object[@classid='clsid:" + theClsId + "']", theManager);
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    Hashtable htControls = new Hashtable();

                    if (theParamNames != null)
                    {
                        foreach (string paramName in theParamNames)
                        {
                            // param children are matched on their NAME attribute, and the setting
                            // is read from the VALUE attribute.
                            XmlNode paramNode = node.SelectSingleNode("param[@NAME='" + paramName + "']", theManager);
                            if (paramNode != null)
                            {
                                string value = (string)(paramNode.Attributes["VALUE"].Value);
                                if (value != null)
                                {
                                    // Plain values are stored exactly as written, an empty string
                                    // included.
                                    htControls.Add(paramName, value);
                                }
                            }
                        }
                    }

                    if (node.Attributes["xd:binding"] != null && node.Attributes["xd:binding"].Value != null)
                    {
                        // The object's xd:binding is stored under the key "xd:binding"; callers
                        // use it to name controls and to find objects again.
                        htControls.Add("xd:binding", node.Attributes["xd:binding"].Value.ToString());
                    }
                    if (theXPathParamNames != null)
                    {
                        foreach (string paramName in theXPathParamNames)
                        {
                            XmlNode paramNode = node.SelectSingleNode("param[@NAME='" + paramName + "']", theManager);
                            if (paramNode != null)
                            {
                                string value = (string)(paramNode.Attributes["VALUE"].Value);
                                // Empty XPath values are skipped, so their key is absent. A value
                                // without a leading '/' and without a prefix gets the form prefix
                                // and '//': with prefix my, "Total" becomes "//my:Total",
                                // "ns:Total" becomes "//ns:Total", and "/my:a" is kept.
                                if (!string.IsNullOrEmpty(value))
                                {
                                    // For the participant class id, Pool holds a comma list. Each
                                    // item is trimmed and turned into a path, and the result is
                                    // stored as a string array: "G1, /my:x" becomes "//my:G1" and
                                    // "/my:x".
                                    if (theClsId == "04a9296b-e40b-4e09-836a-4fe85c674f9a" && paramName == "Pool")
                                    {
                                        string[] values = value.Split(new char[] { ',' });
                                        if (values != null && values.Length > 0)
                                        {
                                            for (int i = 0; i < values.Length; i++)
                                            {
                                                string trimmed = values[i];
                                                trimmed = trimmed.Trim();
                                                if (!trimmed.StartsWith("/")) // xpath
                                                {
                                                    if (trimmed.IndexOf(":") == -1) // The left side must always be an xml path (must have a namespace prefix)
                                                    {
                                                        trimmed = theXmlPrefix + ":" + trimmed; // substitute our namespace prefix
                                                    }
                                                    trimmed = "//" + trimmed; // xpath starts with a / 
                                                }
                                                values[i] = trimmed;
                                            }
                                        }
                                        else
                                        {
                                            values = new string[0];
                                        }
                                        htControls.Add(paramName, values);
                                    }
                                    else
                                    {
                                        if (!value.StartsWith("/")) // xpath
                                        {
                                            if (value.IndexOf(":") == -1) // The left side must always be an xml path (must have a namespace prefix)
                                            {
                                                value = theXmlPrefix + ":" + value; // substitute our namespace prefix
                                            }
                                            value = "//" + value; // xpath starts with a / 
                                        }
                                        htControls.Add(paramName, value);
                                    }
                                }
                            }
                        }
                    }
                    // An entry is added even when no params were found, so the list has one entry
                    // per matched object in document order.
                    theList.Add(htControls);
                }
            }
        }

        /// <summary>
        /// Deletes every object with this class id from its parent; the settings must already have
        /// been read.
        /// </summary>
        private void RemoveCustomControlObjects(XmlDocument theXmlDocument, XmlNamespaceManager theManager, string theClsId)
        {
            XmlNodeList nodes = theXmlDocument.SelectNodes("//object[@classid='clsid:" + theClsId + "']", theManager);
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    node.ParentNode.RemoveChild(node);
                }

            }
            return;
        }

        /// <summary>
        /// Replaces only the first object whose xd:binding equals theBinding, using a deep clone so
        /// that theReplacementNode stays reusable.
        /// </summary>
        private void ReplaceCustomControlObject(XmlDocument theXmlDocument, XmlNamespaceManager theManager, string theBinding, XmlNode theReplacementNode)
        {
            XmlNode node = theXmlDocument.SelectSingleNode("//object[@xd:binding='" + theBinding + "']", theManager);
            if (node != null)
            {
                XmlNode clone = theReplacementNode.CloneNode(true);
                node.ParentNode.ReplaceChild(clone, node);
            }
        }

        /// <summary>
        /// Replaces each object with this class id with a deep clone of theReplacementNode. When
        /// theModifier is given, theItems must hold at least one entry per matched object, and
        /// entry i is passed along with clone i.
        /// </summary>
        private void ReplaceCustomControlObjects(XmlDocument theXmlDocument, XmlNamespaceManager theManager, string theClsId, XmlNode theReplacementNode, ArrayList theItems, CustomControlObjectReplacementModifier theModifier)
        {
            XmlNodeList nodes = theXmlDocument.SelectNodes("//object[@classid='clsid:" + theClsId + "']", theManager);
            if (nodes != null)
            {
                // position counts only clones that needed a generated id, while index counts every
                // object so that it stays aligned with theItems.
                int position = 0;

                int index = 0;
                foreach (XmlNode node in nodes)
                {
                    XmlNode clone = theReplacementNode.CloneNode(true);
                    if (theModifier != null)
                    {
                        Hashtable theItem = (Hashtable)theItems[index];
                        theModifier.Modify(clone, theItem);
                    }
                    index++;
                    // A clone keeps an id it already has, including one set by the modifier; only
                    // clones without one get a generated id and index.
                    if (clone.Attributes["id"] == null || clone.Attributes["id"].Value.Length == 0)
                    {
                        // For the attachment class id, the first object gets id and index
                        // "svattachmentcontainer_0_{position()}" and "0_{position()}" and inner
                        // text "0". The braces form an XSLT attribute value template, so the id
                        // also carries the position at transform time.
                        if (theClsId == "6606da2d-bf4a-44fd-8dc5-30419cad4022")
                        {
                            XmlAttribute attr = theXmlDocument.CreateAttribute("id");
                            string _position = position.ToString() + "_{position()}";
                            attr.Value = "svattachmentcontainer_" + _position;
                            clone.Attributes.Append(attr);

                            // The binding is copied from the attachment settings at the same
                            // position, which lines up because both lists follow document order.
                            if (position < attachmentControls.Count)
                            {
                                Hashtable cntrl = (Hashtable)attachmentControls[position];
                                if (cntrl != null)
                                {
                                    string theBinding = (string)cntrl["xd:binding"];
                                    if (!string.IsNullOrEmpty(theBinding))
                                    {
                                        XmlAttribute bndattr = theXmlDocument.CreateAttribute("binding");
                                        bndattr.Value = theBinding;
                                        clone.Attributes.Append(bndattr);
                                    }
                                }
                            }

                            attr = theXmlDocument.CreateAttribute("index");
                            attr.Value = _position;
                            clone.Attributes.Append(attr);

                            clone.InnerText = position.ToString();
                        }
                        else
                        {
                            // Other class ids get id equal to the class id and an index of 0, 1, 2
                            // for each clone that needed one.
                            XmlAttribute attr = theXmlDocument.CreateAttribute("id");
                            attr.Value = theClsId;
                            clone.Attributes.Append(attr);
                            XmlAttribute indexAttr = theXmlDocument.CreateAttribute("index");
                            indexAttr.Value = position.ToString();
                            clone.Attributes.Append(indexAttr);
                        }
                        position++;
                    }
                    // The clone takes the object's place in its parent.
                    node.ParentNode.ReplaceChild(clone, node);
                }
            }
        }
    }
}
