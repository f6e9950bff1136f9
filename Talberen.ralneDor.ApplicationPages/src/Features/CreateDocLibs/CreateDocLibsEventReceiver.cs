/*
 * Provisions a fixed set of document libraries and a Tasks list on the site a web-scoped feature
 * is activated on, and sends those libraries to the recycle bin when the feature is deactivated.
 * Activation checks each library by title and creates only the missing ones. It then sets
 * localized descriptions for every installed language, plus versioning, forced checkout and
 * content types, through the CustomizeDocumentLibSettings overloads. The Tasks list is created if
 * absent but configured on every activation, after which the site is saved and a workflow
 * association step runs. Unsafe updates on the web are turned on before any change and off again
 * after the site update.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;

namespace Talberen.ralneDor.ApplicationPages.Features.CreateDocLibs
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("916cf104-618c-44fb-9219-80fad3c293b2")]
    public class CreateDocLibsEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Each library block below follows the same order: check the title, add the list, fetch it
        /// back by title, customize it, log. A library that already exists is left untouched, so
        /// settings changed by hand survive reactivation.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {            
            Logger.Debug("CreateDocumentLibraryFeatureReceiver FeatureActivated invoked");

            SPList docLibrary = null;
            try
            {
                // The feature must be scoped to a site; for any other parent the cast yields null,
                // the next line throws, and the catch logs and rethrows, failing activation.
                SPWeb oSPWeb = properties.Feature.Parent as SPWeb;

                string url = oSPWeb.Url;
                
                // Lets list creation and property updates go through during this request; it is
                // reset to false after oSPWeb.Update near the end.
                oSPWeb.AllowUnsafeUpdates = true;

                string strFieldDescription;

                #region Create ShuttleFiles Document Library

                // Existence is looked up by site URL and list title, so this title must match the
                // one passed to Lists.Add below and the one used in FeatureDeactivating.
                if (!SPCommonFunctions.CheckListExistsOnSite(url,"TRANSACTION Scripts"))
                {                       
                    // This description is read through the web overload;
                    // CustomizeDocumentLibSettings later sets the description again for each
                    // installed language.
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_ShuttleFiles);
                    // Arguments are title, description, URL segment, feature ID, list template
                    // type, document template type and quick-launch option; the library's address
                    // uses the URL segment ShuttleFiles, not the title.
                    oSPWeb.Lists.Add("TRANSACTION Scripts", strFieldDescription, "ShuttleFiles", "8C6535D6-2934-4185-87DA-72C9AE4C8221", 88102, "100", SPListTemplate.QuickLaunchOptions.On);
                    // Lists.Add returns the new list's GUID rather than the list, so the list is
                    // fetched again by title for customizing.
                    docLibrary = oSPWeb.Lists["TRANSACTION Scripts"];
                    
                    // Passing true keeps the library on the quick launch once the helper's
                    // settings are applied.
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_ShuttleFiles", true);

                    Logger.Debug("Shuttle files doc lib created");
                }
               
                #endregion

                #region Create DataFiles Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Data Files"))
                {                    
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_DataFiles);
                    oSPWeb.Lists.Add("Data Files", strFieldDescription, "DataFiles", "0821EAA3-5270-4b1b-BC68-EB172C26E47E", 88103, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["Data Files"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_DataFiles", true);

                    Logger.Debug("Data Template doc lib created");
                }

                #endregion

                #region Create Data Template Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Data Templates"))
                {                    
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_DataTemplates);
                    oSPWeb.Lists.Add("Data Templates", strFieldDescription, "Data Templates", "c5e2ff3f-b7fe-4483-b65c-2806db8e3031", 88103, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["Data Templates"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_DataTemplates", true);

                    Logger.Debug("Data files doc lib created");
                }

                #endregion

                #region Create SupportingFiles Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Supporting Files"))
                {                    
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_SupportingFiles);
                    // Built on the standard SharePoint document library feature with list template
                    // type 101 rather than a custom template, as are Backup Restore Log Files and
                    // CENTRAL Zip Files.
                    oSPWeb.Lists.Add("Supporting Files", strFieldDescription, "SupportingFiles", "00BFEA71-E717-4E80-AA17-D0C71B360101", 101, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["Supporting Files"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_SupportingFiles", true);

                    Logger.Debug("Supporting files doc lib created");
                }

                #endregion 

                #region Create RunCompletedDataFiles Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Completed Data Files"))
                {                    
                    strFieldDescription= SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_RunCompletedFiles);
                    // Uses the same feature ID and template number as the Trash library created
                    // further down.
                    oSPWeb.Lists.Add("Completed Data Files", strFieldDescription, "RunCompletedDataFiles", "57d900b8-aa68-447c-900b-68098211e321", 88103, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["Completed Data Files"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_RunCompletedFiles", true);

                    Logger.Debug("Archive files doc lib created");
                }

                #endregion 

                #region Create QueryFiles Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "QUERY scripts"))
                {                     
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_QueryScripts);
                    oSPWeb.Lists.Add("QUERY scripts", strFieldDescription, "QueryFiles", "83519D74-45AF-42cb-BADA-8CF0A910ACD6", 88105, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["QUERY scripts"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_QueryScripts", true);

                    Logger.Debug("Query files doc lib created");                
                }

                #endregion 

                #region Create QueryTemplates Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "QUERY Templates"))
                {                     
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_QueryTemplates);
                    oSPWeb.Lists.Add("QUERY Templates", strFieldDescription, "QueryTemplates", "C3270D49-C35E-4bee-A09A-C7C47C2717B9", 88106, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["QUERY Templates"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_QueryTemplates", true);

                    Logger.Debug("Query Templates doc lib created");                
                }

                #endregion

                #region Create Data Dictionaly Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Data Dictionaries"))
                {
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_DataDictionary);     
                    oSPWeb.Lists.Add("Data Dictionaries", strFieldDescription, "DataDictionaries", "08918D84-F22F-4705-9FAC-02EA678D6E72", 88108, "100", SPListTemplate.QuickLaunchOptions.On);                
                    docLibrary = oSPWeb.Lists["Data Dictionaries"];

                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_DataDictionary", true);

                    Logger.Debug("Data dictionaries doc lib created");                
                }

                #endregion 

                #region Create Query Data Files Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "QUERY Data Files"))
                {
                    strFieldDescription= SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_QueryDataFile);
                    oSPWeb.Lists.Add("QUERY Data Files", strFieldDescription, "QueryDataFiles", "df846a4f-ca20-4ae9-b66b-56658af61175", 88109, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["QUERY Data Files"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_QueryDataFile", true);

                    Logger.Debug("Query Data files doc lib created");                    
                }

                #endregion 

                #region Create MultiplralneDorFiles Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Multiple TRANSACTION Scripts"))
                {                   
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_MultipleTxRFiles);
                    // Libraries from here through Trash use QuickLaunchOptions.DoNotChange and the
                    // two-argument helper, which leaves OnQuickLaunch alone, so their quick-launch
                    // state is whatever the template gives.
                    oSPWeb.Lists.Add("Multiple TRANSACTION Scripts", strFieldDescription, "MultiplralneDorFiles", "D4C9AD22-DEB1-46c1-ADCB-5EDCA5E78E9F", 88104, "100", SPListTemplate.QuickLaunchOptions.DoNotChange);
                    docLibrary = oSPWeb.Lists["Multiple TRANSACTION Scripts"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_MultipleTxRFiles");

                    Logger.Debug("Multiple Shuttle files doc lib created");                    
                }

                #endregion 
                
                #region Create MultipleQueryFiles Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Multiple QUERY Scripts"))
                {
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_MultipleQueryFiles);
                    oSPWeb.Lists.Add("Multiple QUERY Scripts", strFieldDescription, "MultipleQueryFiles", "01371827-69c1-42b7-8da9-0eb367176d49", 88110, "100", SPListTemplate.QuickLaunchOptions.DoNotChange);
                    docLibrary = oSPWeb.Lists["Multiple QUERY Scripts"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_MultipleQueryFiles");

                    Logger.Debug("Multiple Query files doc lib created");                    
                }

                #endregion 

                #region Create QueryInputFiles Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Query Input Files"))
                {
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_QueryInputFiles);
                    oSPWeb.Lists.Add("Query Input Files", strFieldDescription, "QueryInputFiles", "BD80D626-89C7-495d-8637-9D7ED02DFBDC", 88107, "100", SPListTemplate.QuickLaunchOptions.DoNotChange);
                    
                    docLibrary = oSPWeb.Lists["Query Input Files"];
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_QueryInputFiles");

                    Logger.Debug("Query input files doc lib created");                    
                }

                #endregion
                
                #region Create Backup Restore Log Files Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Backup Restore Log Files"))
                {                  
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_BackRestoreLogFiles);
                    oSPWeb.Lists.Add("Backup Restore Log Files", strFieldDescription, "BackupRestoreLogFiles", "00BFEA71-E717-4E80-AA17-D0C71B360101", 101, "100", SPListTemplate.QuickLaunchOptions.DoNotChange);
                    docLibrary = oSPWeb.Lists["Backup Restore Log Files"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_BackRestoreLogFiles");

                    Logger.Debug("Supporting files doc lib created");
                }

                #endregion

                #region Create Trash Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Trash"))
                {                   
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_Trash);
                    oSPWeb.Lists.Add("Trash", strFieldDescription, "Trash", "57d900b8-aa68-447c-900b-68098211e321", 88103, "100", SPListTemplate.QuickLaunchOptions.DoNotChange);
                    docLibrary = oSPWeb.Lists["Trash"];
                    
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_Trash");

                    Logger.Debug("Trash doc lib created");
                }

                #endregion

                #region Create Package Document Library

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "Solution Packages"))
                {                   
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_WorkflowsPackage);
                    // Shown on the quick launch like the first group; its description comes from
                    // the WorkflowsPackage resource key.
                    oSPWeb.Lists.Add("Solution Packages", strFieldDescription, "SolutionPackages", "4eac4502-a9da-43ed-92c7-fd6966c4db45", 88111, "100", SPListTemplate.QuickLaunchOptions.On);
                    docLibrary = oSPWeb.Lists["Solution Packages"];
                    CustomizeDocumentLibSettings(docLibrary, "CreateDocLibs_IDS_WorkflowsPackage", true);

                    Logger.Debug("Shuttle files doc lib created");
                }

                #endregion 

                #region Zip File MetaData

                if (!SPCommonFunctions.CheckListExistsOnSite(url, "CENTRAL Zip Files"))
                {                                    
                    strFieldDescription = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_ZipFiles);
                    // Configured inline instead of through CustomizeDocumentLibSettings because it
                    // needs the opposite settings: no versioning, no forced checkout and no
                    // content types.
                    oSPWeb.Lists.Add("CENTRAL Zip Files", strFieldDescription, "CENTRALZipFiles", "00BFEA71-E717-4E80-AA17-D0C71B360101", 101, "100", SPListTemplate.QuickLaunchOptions.DoNotChange);
                    docLibrary = oSPWeb.Lists["CENTRAL Zip Files"];                    
                    docLibrary.EnableVersioning = false;
                    docLibrary.ForceCheckout = false;
                    docLibrary.ContentTypesEnabled = false;
                    // Update the List Description in all languages
                    string strZipListName = string.Empty;
                    SPLanguageCollection languageCollection = SPRegionalSettings.GlobalInstalledLanguages;
                    System.Globalization.CultureInfo cultureInfo = null;
                    // The count is read once into i while j walks from 0 to i-1; with two
                    // installed languages, say LCIDs 1033 and 1031, the loop sets the description
                    // for en-US and then for de-DE.
                    for (int i = languageCollection.Count, j = 0; j < i; j++)
                    {
                        cultureInfo = new CultureInfo(languageCollection[j].LCID);
                        strZipListName = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_ZipFiles, (uint)cultureInfo.LCID);
                        // Each pass stores one culture's text in the list's multilingual
                        // description; nothing is saved until Update below.
                        docLibrary.DescriptionResource.SetValueForUICulture(cultureInfo, strZipListName);
                        cultureInfo = null;
                    }
                    // One Update commits the three flags and all localized descriptions together.
                    docLibrary.Update();

                    Logger.Debug("Zip files doc lib created");
                }                       

                #endregion 

                #region Task List Creation

                const string cstrTaskList = "Tasks";
                // Used as the description only when the Tasks list has to be created below.
                string strTaskDesc = SPResources.GetLocalizedString(oSPWeb, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_Tasks);
                
                if (!SPCommonFunctions.CheckListExistsOnSite(url, cstrTaskList))
                {
                    SPListTemplateCollection listTemplateCollection = oSPWeb.ListTemplates;
                    int listTemplateCount = listTemplateCollection.Count;
                    SPListTemplate tmpTaskListTemplate = null;
                    // Searches the web's available list templates for one whose internal name
                    // equals Tasks, ignoring case; the loop stops at the first match and leaves it
                    // in tmpTaskListTemplate.
                    for (int i = 0; i < listTemplateCount; i++)
                    {
                        tmpTaskListTemplate = listTemplateCollection[i];

                        if (tmpTaskListTemplate.InternalName.ToUpperInvariant().Equals(cstrTaskList, StringComparison.InvariantCultureIgnoreCase))
                        { 
                            break;
                        }
                    }
                    // This Add overload takes the template object found above instead of a feature
                    // ID and template number.
                    oSPWeb.Lists.Add(cstrTaskList, strTaskDesc, tmpTaskListTemplate);

                    Logger.Debug("Tasks list created");
                }

                // Runs whether or not the list was just created, so an existing Tasks list also
                // gets assignment e-mail, a quick-launch link and localized descriptions on each
                // activation.
                SPList taskList = oSPWeb.Lists[cstrTaskList];
                // Makes SharePoint send an e-mail to the user a task is assigned to.
                taskList.EnableAssignToEmail = true;
                taskList.OnQuickLaunch = true;
                
                string strTaskListName = string.Empty;
                SPLanguageCollection languageCol = SPRegionalSettings.GlobalInstalledLanguages;
                System.Globalization.CultureInfo cultureColInfo = null;
                // Same per-language pass as in CustomizeDocumentLibSettings, but with the Tasks
                // resource and applied to the task list.
                for (int i = languageCol.Count, j = 0; j < i; j++)
                {
                    cultureColInfo = new CultureInfo(languageCol[j].LCID);
                    strTaskListName = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.CreateDocLibs_IDS_Tasks, (uint)cultureColInfo.LCID);
                    taskList.DescriptionResource.SetValueForUICulture(cultureColInfo, strTaskListName);
                    cultureColInfo = null;
                }

                taskList.Update();

                #endregion

                #region Update Site Content

                // Saves site-level changes and then turns unsafe updates back off before the
                // workflow step.
                oSPWeb.Update();
                oSPWeb.AllowUnsafeUpdates = false;

                Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.SiteCreation oSiteCreation = new Talberen.ralneDor.ApplicationPages.BusinessAccessLayer.SiteCreation();
                // Runs last, after every library and the Tasks list exist and the site has been
                // saved; what gets associated is decided inside SiteCreation.
                oSiteCreation.AssociateWorkflowWithContentType(oSPWeb);

                #endregion

                Logger.Debug("Exiting CreateDocumentLibraryFeatureReceiver FeatureActivated");
            }
            catch (Exception ex)
            {
                // A failure stops all blocks after it; libraries already added stay on the site,
                // since Lists.Add commits immediately, and the rethrow makes activation report
                // failure.
                Logger.Error("Error while activating CreateDocLib Feature ", ex);
                throw ex;
            }
            finally
            {
                docLibrary = null;
            }

        }

        #region Common Functions

        /// <summary>
        /// Sets a library's description for every installed language from the resource key
        /// strFieldname, turns on versioning, forced checkout and content types, sets the
        /// quick-launch flag, and saves it all with one Update. The key is passed as a string, not
        /// a lambda, so it must match a resource name exactly.
        /// </summary>
        private void CustomizeDocumentLibSettings(SPList pobjSPList, string strFieldname, bool QuickLaunchEnable)
        {
            #region Update the List Description in all languages

            string strDescription = string.Empty;
            SPLanguageCollection objSPCol = SPRegionalSettings.GlobalInstalledLanguages;
            System.Globalization.CultureInfo objCI = null;
           

            for (int i = objSPCol.Count, j = 0; j < i; j++)
            {
                objCI = new CultureInfo(objSPCol[j].LCID);
                strDescription = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, strFieldname, (uint)objCI.LCID);
                pobjSPList.DescriptionResource.SetValueForUICulture(objCI, strDescription);               
                objCI = null;
            }

            #endregion
            pobjSPList.EnableVersioning = true;
            pobjSPList.ForceCheckout = true;
            pobjSPList.ContentTypesEnabled = true;
            pobjSPList.OnQuickLaunch = true;
            // This assignment decides the final value; every caller in this class passes true.
            pobjSPList.OnQuickLaunch = QuickLaunchEnable;
            pobjSPList.Update();
        }

        /// <summary>
        /// Same as the three-argument overload except that OnQuickLaunch keeps the value it had
        /// when the list was added.
        /// </summary>
        private void CustomizeDocumentLibSettings(SPList pobjSPList, string strFieldname)
        {
            #region Update the List Description in all languages

            string strDescription = string.Empty;
            SPLanguageCollection objSPCol = SPRegionalSettings.GlobalInstalledLanguages;
            System.Globalization.CultureInfo objCI = null;
            
            for (int i = objSPCol.Count, j = 0; j < i; j++)
            {
                objCI = new CultureInfo(objSPCol[j].LCID);
                strDescription = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, strFieldname, (uint)objCI.LCID);
                pobjSPList.DescriptionResource.SetValueForUICulture(objCI, strDescription);               
                objCI = null;
            }

            #endregion

            pobjSPList.EnableVersioning = true;
            pobjSPList.ForceCheckout = true;
            pobjSPList.ContentTypesEnabled = true;
            pobjSPList.Update();
        }

        /// <summary>
        /// Recycles the named list only if a list with that title exists on the site at
        /// pstrSiteURL; an absent list is skipped silently, so deactivation still completes when
        /// some libraries were never created or were already removed.
        /// </summary>
        private void DeleteDocumentLibrary(SPListCollection pobjSPListCollection, string pstrDocumentLibName, string pstrSiteURL)
        {
            if (SPCommonFunctions.CheckListExistsOnSite(pstrSiteURL, pstrDocumentLibName))
            {
                // Recycle moves the library and its contents to the site recycle bin instead of
                // deleting them permanently, so they can be restored from there.
                pobjSPListCollection[pstrDocumentLibName].Recycle();
            }
        }
        #endregion

        /// <summary>
        /// Removes the libraries that activation creates, each by title; Tasks is not among them
        /// and stays on the site.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {         
            Logger.Debug("CreateDocumentLibraryFeatureReceiver FeatureDeactivating invoked");

            SPListCollection spListCollection = null;
            try
            {
                SPWeb oSPWeb = properties.Feature.Parent as SPWeb;

                string url = oSPWeb.Url;
                spListCollection = oSPWeb.Lists;
                
                oSPWeb.AllowUnsafeUpdates = true;

                #region Delete the Document Library 

                DeleteDocumentLibrary(spListCollection, "TRANSACTION Scripts", url);
                DeleteDocumentLibrary(spListCollection, "Data Files", url);

                DeleteDocumentLibrary(spListCollection, "Supporting Files", url);

                DeleteDocumentLibrary(spListCollection, "Backup Restore Log Files", url);
                DeleteDocumentLibrary(spListCollection, "Completed Data Files", url);
                DeleteDocumentLibrary(spListCollection, "Multiple TRANSACTION Scripts", url);

                DeleteDocumentLibrary(spListCollection, "QUERY scripts", url);
                DeleteDocumentLibrary(spListCollection, "QUERY Templates", url);
                DeleteDocumentLibrary(spListCollection, "Query Input Files", url);
                DeleteDocumentLibrary(spListCollection, "Data Dictionaries", url);
                DeleteDocumentLibrary(spListCollection, "QUERY Data Files", url);
                DeleteDocumentLibrary(spListCollection, "Trash", url);
                DeleteDocumentLibrary(spListCollection, "Data Templates", url);
                DeleteDocumentLibrary(spListCollection, "Multiple QUERY Scripts", url);

                DeleteDocumentLibrary(spListCollection, "CENTRAL Zip Files", url);
                DeleteDocumentLibrary(spListCollection, "Solution Packages", url);

                #endregion

                #region Update Site Content

                // Saves the web after the recycles and switches unsafe updates back off.
                oSPWeb.Update();
                oSPWeb.AllowUnsafeUpdates = false;
                Logger.Debug("Exiting CreateDocumentLibraryFeatureReceiver FeatureActivated");
            }
            catch (Exception ex)
            {
                // As on activation, errors are logged and rethrown; libraries recycled before the
                // failure stay in the recycle bin.
                Logger.Error("Error while deactivating CreateDocLib Feature ", ex);
                throw ex;
            }
            finally
            {
                spListCollection = null;
            }

            #endregion
        }

        /// <summary>
        /// Installing and uninstalling the feature do no work here; all provisioning happens on
        /// activation and deactivation.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {            
            return;
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {            
            return;
        }        
    }    
}
