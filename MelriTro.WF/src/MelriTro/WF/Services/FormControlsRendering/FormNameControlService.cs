/*
 * Fills in and reads back header fields of a workflow form's XML document, using the form-name
 * controls of a FormZombie, each a Hashtable of XPath settings. UpdateFormXml walks every control
 * and writes the form name, form-definition version, description, task URL and process-definition
 * name and version into the nodes those XPaths select. Most of these writes happen only when the
 * target node is empty or an update is forced. Form names are built from a comma-separated
 * template whose parts are either XPaths into the same document or inline name templates resolved
 * by the injected name-generation service. GetFormName and GetFormDescription read the first
 * control's fields back out, with fallbacks, and GetUrl builds the link stored in the URL field.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Net.Http;
using MelriTro.SharedInfra;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.WF.Interfaces;
using System.Xml;
using System.Web;
using MelriTro.DAL;
using System.Net.Http.Headers;

namespace MelriTro.WF.Services.FormControlsRendering
{
    /// <summary>
    /// Applies form-name control settings to form XML and reads the resulting name and description
    /// back.
    /// </summary>
    public class FormNameControlService : IFormNameControlService
    {

        private readonly ILogger<FormNameControlService> _logger;
        /// <summary>
        /// Resolves inline name-template components that do not resolve to a node in the form XML.
        /// </summary>
        private readonly ISVNameGenService _nameGenService;
        private readonly FinxContext _finxContext;

        public FormNameControlService(FinxContext finxContext, ISVNameGenService nameGenService,  ILogger<FormNameControlService> logger)
        {
            _nameGenService = nameGenService;
            _logger = logger;
            _finxContext = finxContext;
        }

        /// <summary>
        /// Mutates theXmlDocument in place and returns nothing; isBeginning separates the run at
        /// the start of a process from later runs, and processState decides which fields may be
        /// written.
        /// </summary>
        public void UpdateFormXml(Guid solutionId, string libraryId, string scriptSolutionId, string procDefId, string processId, string itemId,
            string procDefName, string procDefVersion, string formRunningProcessView, string formCompletedProcessView, bool hasExternalContent, MelriTro.Workflow.Shared.WFProcessState processState, string formDefinitionVersion, FormZombie fz,
            XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager, bool isBeginning, string baseUrl, string formDescription)
        {

            _logger.LogDebug("Entering");

            bool bUpdate = false;

            // Each entry is a Hashtable read by the keys FieldName, RunAt, ForceTitleUpdate,
            // FormDefinitionVersion, TemplateName, FieldDescription, UrlFieldName,
            // ProcessDefinitionName and ProcessDefinitionVersion; a missing key reads as null and
            // that step is skipped.
            ArrayList al = fz.FormNameControls;
            foreach (Hashtable item in al)
            {
                string s = (String)item["FieldName"];
                String RunAt = (String)item["RunAt"];
                // Only the exact string "-1" forces the title to be rebuilt over an existing
                // value.
                bool bForcedTitleUpdate =( (String)item["ForceTitleUpdate"]=="-1");
                // In Cancelled, deleted, Completed or closed states the force flag is ignored, so
                // an existing name is kept and only an empty name field can still be filled.
                if (bForcedTitleUpdate && (processState==MelriTro.Workflow.Shared.WFProcessState.Cancelled ||
                    processState == MelriTro.Workflow.Shared.WFProcessState.deleted ||
                    processState == MelriTro.Workflow.Shared.WFProcessState.Completed ||
                    processState== MelriTro.Workflow.Shared.WFProcessState.closed))
                {
                    //To prevent overwrite of subform names formnamecontrols if processstate is completed.
                    bForcedTitleUpdate = false;
                }
                // A missing RunAt behaves as "0", meaning the name is built on the beginning run.
                if (String.IsNullOrEmpty(RunAt))
                {
                    RunAt = "0";
                }

                if (!String.IsNullOrEmpty(s))
                {
                    XmlNode n = theXmlDocument.SelectSingleNode(s, theNamespaceManager);

                    if (n != null)
                    {
                        // The name is written only if the field is empty or forced, and the phase
                        // matches: RunAt "0" with isBeginning, or RunAt "1" without it. Any other
                        // RunAt value never writes a name. For example, RunAt "1" with an empty
                        // field is skipped at the beginning and filled on a later run.
                        if ((String.IsNullOrEmpty(n.InnerText) || bForcedTitleUpdate) && ((RunAt == "0" && isBeginning) || (RunAt == "1" && !isBeginning)))
                        {
                            //No form name currently exists, so create one.

                            if (formDefinitionVersion != "0")
                            {
                                // Runs only when formDefinitionVersion is not "0". The version
                                // XPath comes from the same control, and the node is written only
                                // if it is still empty.
                                _logger.LogInformation("Version is non-null.");

                                //Update the version field.

                                s = (String)item["FormDefinitionVersion"];

                                if (!String.IsNullOrEmpty(s))
                                {
                                    _logger.LogInformation("FormDefinitionVersion XPath is non-null.");
                                    _logger.LogInformation("FormDefinitionVersion XPath: {0}", s);

                                    XmlNode versionNode = theXmlDocument.SelectSingleNode(s, theNamespaceManager);

                                    if (versionNode != null)
                                    {
                                        _logger.LogInformation("FormDefinitionVersion node is non-null.");

                                        if (String.IsNullOrEmpty(versionNode.InnerText))
                                        {
                                            _logger.LogInformation("About to update the node.");

                                            versionNode.InnerText = formDefinitionVersion;
                                            bUpdate = true;
                                        }
                                    }
                                }
                            }

                            string sNewFormName = "";

                            // When TemplateName is empty, sNewFormName stays empty and the default
                            // name below is used.
                            string sFormNameTemplate = (String)item["TemplateName"];

                            if (!String.IsNullOrEmpty(sFormNameTemplate))
                            {
                                _logger.LogInformation("Template name is non-null.Template Name: {0}", sFormNameTemplate);

                                //get all of the ,-delimited components first
                                String[] formNameComponents = sFormNameTemplate.Split(',');
                                // Parts are split on commas only, so a single component cannot
                                // contain a comma.
                                formNameComponents = SVCoreUtility.TrimStrings(formNameComponents);

                                for (int i = 0; i < formNameComponents.Length; i++)
                                {
                                    _logger.LogInformation("About to consider a name component.");

                                    string componentString = formNameComponents[i].Trim();

                                    _logger.LogInformation("Form Name Component: {0}", componentString);

                                    // Components that do not start with "/" are searched anywhere
                                    // in the document, so "Title" becomes "//Title".
                                    if (!componentString.StartsWith("/"))
                                    {
                                        componentString = "//" + componentString;
                                    }

                                    XmlNode theComponentNode = null;

                                    // An invalid expression, such as one using a prefix the
                                    // namespace manager does not know, can make selection throw.
                                    // It is caught and treated as "no node", which lets such text
                                    // fall through to inline template handling.
                                    try
                                    {
                                        _logger.LogInformation("About to get the node.");

                                        theComponentNode = theXmlDocument.SelectSingleNode(componentString, theNamespaceManager);

                                        _logger.LogInformation("Got the node.");
                                    }
                                    catch (Exception ex1)
                                    {
                                        _logger.LogInformation("Exception thrown (continuing): {0}", ex1.ToString());

                                        theComponentNode = null;
                                    }

                                    if (theComponentNode != null)
                                    {
                                        // Parts are concatenated with no separator. For example,
                                        // "FirstName, LastName" with nodes "Ann" and "Lee" gives
                                        // "AnnLee".
                                        sNewFormName += theComponentNode.InnerText;
                                    }
                                    else
                                    {
                                        //no node was found, so consider that the string might be an inline 
                                        //formname template
                                        if (!formNameComponents[i].StartsWith("/"))
                                        {
                                            // The untrimmed component is checked for a leading
                                            // "/": only text originally written without one is
                                            // treated as an inline name template, and the trimmed
                                            // text is passed on.
                                            componentString = formNameComponents[i].Trim();

                                            _logger.LogInformation("About to generate a name template.");

                                            Guid? tSolGuid = solutionId;

                                            // Templates are solution-scoped and keyed by
                                            // solutionId by default. The "global_nt:" and
                                            // "app_nt:" prefixes select the Global or App scope
                                            // and pass no solution id.
                                            int tType = (int)tTemplateType.Solution;

                                            if (componentString.StartsWith("global_nt:"))
                                            {
                                                tType = (int)tTemplateType.Global;

                                                // Replace removes every occurrence of the prefix
                                                // text, not just the leading one.
                                                componentString = componentString.Replace("global_nt:", string.Empty);

                                                tSolGuid = null;
                                            }
                                            else if (componentString.StartsWith("app_nt:"))
                                            {
                                                componentString = componentString.Replace("app_nt:", string.Empty);


                                                tType = (int)tTemplateType.App;

                                                tSolGuid = null;
                                            }

                                            sNewFormName += _nameGenService.MakeNameFromTemplate(componentString, tSolGuid, tType);

                                            _logger.LogInformation("Generated a name template.");
                                        }
                                        else
                                        {
                                            // An XPath-looking part that matched nothing
                                            // contributes nothing to the name.
                                            _logger.LogInformation("The form name component '{0}' looks like XPath, but did not resolve to a field.  Skipping name template generation for this field.", formNameComponents[i]);
                                        }
                                    }
                                }

                                _logger.LogDebug("Form Name: {0}", sNewFormName);

                                // The concatenated name replaces any existing text, including
                                // forced overwrites of a non-empty field.
                                n.InnerText = sNewFormName;

                                bUpdate = true;
                            }

                            // Covers both a missing template and a template whose parts all
                            // produced nothing.
                            if (String.IsNullOrEmpty(sNewFormName))
                            {
                                _logger.LogInformation("Form Name result is null  Updating to default.");

                                // The fallback name is the process definition name followed by the
                                // current local time in the general "G" format of the current
                                // culture.
                                n.InnerText = procDefName + " " + DateTime.Now.ToString("G");

                                bUpdate = true;
                            }
                        }
                    }
                }

                // On the beginning run, the description is written whenever its node exists, even
                // over existing text and regardless of RunAt or the force flag. formDescription
                // must not be null when a description node is found, because Trim is called on it.
                if (isBeginning)
                {
                    // Update Description
                    string sDescriptionField = (String)item["FieldDescription"];
                    if (!String.IsNullOrWhiteSpace(sDescriptionField))
                    {
                        XmlNode descriptionNode = theXmlDocument.SelectSingleNode(sDescriptionField, theNamespaceManager);
                        if (descriptionNode != null)
                        {
                            descriptionNode.InnerText = formDescription.Trim();
                        }
                    }
                }



                // URL, name and version fields are filled only after the process has left the
                // Undefined and Draft states, and only if they are still empty, so later runs keep
                // the first values written.
                if (processState != WFProcessState.Undefined && processState != WFProcessState.Draft)
                {
                    _logger.LogInformation("Reference ID is non-null.  About to process URL field in form name control.");

                    s = (String)item["UrlFieldName"];

                    if (!String.IsNullOrEmpty(s))
                    {
                        _logger.LogDebug("XPath: {0}", s);

                        XmlNode urlNode = theXmlDocument.SelectSingleNode(s, theNamespaceManager);

                        _logger.LogInformation("Selected the node.");

                        if (urlNode != null)
                        {
                            if (String.IsNullOrEmpty(urlNode.InnerText))
                            {
                                _logger.LogInformation("Inner text is null.  About to set value.");

                                // The scriptSolutionId goes into the URL's solutionId parameter,
                                // and the solution Guid's text becomes the composer package id.
                                string sURL = GetUrl(processState, procDefName, procDefId, libraryId, processId, formRunningProcessView, formCompletedProcessView, scriptSolutionId, itemId, solutionId.ToString(), hasExternalContent, baseUrl);

                                urlNode.InnerText = sURL;

                                bUpdate = true;

                                _logger.LogDebug("URL: {0}", sURL);
                            }
                        }
                    }
                }

                // These fields get the process definition name and version passed by the caller,
                // each written only into an empty node.
                if (processState != WFProcessState.Undefined && processState != WFProcessState.Draft)
                {
                    _logger.LogInformation("Process is non-null.  About to process the name and version attributes in the Form Name Control.");

                    s = (String)item["ProcessDefinitionName"];

                    //如果Name不为空的话，处理流程定义Name在FormName中的赋值
                    if (!String.IsNullOrEmpty(s))
                    {
                        _logger.LogDebug("ProcessDefinitionName XPath: {0}", s);

                        XmlNode nameNode = theXmlDocument.SelectSingleNode(s, theNamespaceManager);

                        if (nameNode != null)
                        {
                            _logger.LogInformation("ProcessDefinitionName node is non-null.");

                            if (String.IsNullOrEmpty(nameNode.InnerText))
                            {
                                _logger.LogInformation("Node inner text is empty.");

                                nameNode.InnerText = procDefName;

                                bUpdate = true;
                            }
                        }
                    }

                    s = (String)item["ProcessDefinitionVersion"];

                    //如果Version不为空的话，处理流程定义Version在FormName中的赋值
                    if (!String.IsNullOrEmpty(s))
                    {
                        _logger.LogDebug("ProcessDefinitionVersion XPath: {0}", s);

                        XmlNode versionNode = theXmlDocument.SelectSingleNode(s, theNamespaceManager);

                        if (versionNode != null)
                        {
                            _logger.LogInformation("ProcessDefinitionVersion node is non-null.");

                            if (String.IsNullOrEmpty(versionNode.InnerText))
                            {
                                versionNode.InnerText = procDefVersion;
                                bUpdate = true;
                            }
                        }
                    }

                }
            }   //       foreach (Hashtable item in al)

            _logger.LogDebug("Exiting");

        }

        /// <summary>
        /// Returns the text of the first control's FieldName node. When there are no controls, no
        /// XPath, no node, or only whitespace text, it returns
        /// SVUtility.GetDefaultFormName(procDefName) instead.
        /// </summary>
        public string GetFormName(FormZombie fz, string procDefName, XmlDocument formXml, XmlNamespaceManager nm)
        {
            _logger.LogDebug("Entering");

            string result = String.Empty;

            if (fz.FormNameControls.Count > 0)
            {
                _logger.LogInformation("Form Name Controls were found.");

                // Only the first control is consulted, even though UpdateFormXml writes through
                // every control.
                Hashtable theHashTable = (Hashtable)(fz.FormNameControls[0]);

                string sXPath = (String)theHashTable["FieldName"];

                if (!String.IsNullOrEmpty(sXPath))
                {
                    _logger.LogInformation("XPath led to a field.");

                    XmlNode n = formXml.SelectSingleNode(sXPath, nm);

                    if (n != null)
                    {
                        _logger.LogInformation("Node was retrieved.");

                        result = n.InnerText;

                        _logger.LogDebug("Returning Form Name: {0}", result);
                    }

                }
            }

            if (String.IsNullOrWhiteSpace(result))
            {
                result = SVUtility.GetDefaultFormName(procDefName);
            }
            _logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Returns currentDescription unless the first control's FieldDescription XPath selects a
        /// node. In that case the node's text is returned as is, even when empty, since there is no
        /// whitespace fallback as in GetFormName.
        /// </summary>
        public string GetFormDescription(FormZombie fz, XmlDocument formXml, XmlNamespaceManager nm, string currentDescription)
        {
            _logger.LogDebug("Entering");

            string result = currentDescription;

            if (fz.FormNameControls.Count > 0)
            {
                _logger.LogInformation("Form Name Controls were found.");

                Hashtable theHashTable = (Hashtable)(fz.FormNameControls[0]);

                string sXPath = (String)theHashTable["FieldDescription"];

                if (!String.IsNullOrEmpty(sXPath))
                {
                    _logger.LogInformation("XPath led to a field.");

                    XmlNode n = formXml.SelectSingleNode(sXPath, nm);

                    if (n != null)
                    {
                        _logger.LogInformation("Node was retrieved.");

                        result = n.InnerText;

                        // The log text says "Form Name", but the value is the description.
                        _logger.LogDebug("Returning Form Name: {0}", result);
                    }
                    else
                    {
                        result = currentDescription;
                    }

                }
                else
                {
                    result = currentDescription;
                }
            }

            _logger.LogDebug("Exiting");

            return result;
        }

        /// <summary>
        /// Template scopes are passed to the name service as ints through these implicit values:
        /// None 0, Solution 1, App 2, Global 3.
        /// </summary>
        internal enum tTemplateType
        {
            None,
            Solution,
            App,
            Global
        }


        /// <summary>
        /// Returns an empty string in the Undefined and Draft states. Otherwise it fills a fixed
        /// route template by plain text substitution, with no encoding of the inserted values.
        /// </summary>
        public string GetUrl(WFProcessState wFProcessState, string itemName , string procDefId, string libraryId, string processId, string runningViewName, string postProcessViewName, string solutionId, string itemId, string composerPackageId, bool hasExternalContent, string baseUrl)
        {
            string result = string.Empty;

            if (wFProcessState != WFProcessState.Undefined && wFProcessState != WFProcessState.Draft)
            {
                string viewName = string.Empty;

                // Running processes link to the running view. Every other non-draft state, such as
                // Completed or Cancelled, uses the post-process view.
                if (wFProcessState == WFProcessState.Running)
                {
                    viewName = runningViewName;
                }
                else
                {
                    viewName = postProcessViewName;
                }

                //this section relates to the WF header parameters where "FieldName", "ProcessDefinitionName", 
                //"ProcessDefinitionVersion", "UrlFieldName", and "TemplateName" are defined.
                //if UrlFieldName is defined, then it defines an XPath to the form and a URL to the current task.
                result = "{baseUrl}/#/winforms?procDefId={procDefId}&name={itemName}&formView={viewName}&lid={libraryId}&readOnly=true&solutionId={solutionId}&dataItemId={dataItemId}&ftype=11&composerPkgId={composerPackageId}&extcont={hasExternalContent}&pid={processId}";

                result = result.Replace("{baseUrl}", baseUrl);

                result = result.Replace("{procDefId}", procDefId);

                result = result.Replace("{itemName}", itemName);

                result = result.Replace("{viewName}", viewName);

                result = result.Replace("{libraryId}", libraryId);

                result = result.Replace("{solutionId}", solutionId);

                result = result.Replace("{dataItemId}", itemId);

                result = result.Replace("{composerPackageId}", composerPackageId);

                // The bool becomes "True" or "False" in the query string.
                result = result.Replace("{hasExternalContent}", hasExternalContent.ToString());

                result = result.Replace("{processId}", processId);
            }

            return result;
        }
    }
}
