/*
 * Prepares a SharePoint web for the application. It adds custom workflow task content types to the
 * Tasks list and replaces the built-in folder content type in six document libraries with a custom
 * one that carries an ItemDeleting receiver. It also associates review workflows with document
 * content types, registers event receivers on the web and its lists, creates role definitions and
 * groups, and keeps a "CentralSiteVersion" entry in the web's property bag. Methods that take an
 * SPWeb work on a web the caller opened, and UpdateTaskFields, AssociateWorkflowWithContentType
 * and AddEventReceivers dispose it when they finish without error. Methods that take a URL open
 * and dispose their own SPSite and SPWeb, and the four property-bag methods run elevated and log
 * failures instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using System.Globalization;

using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.Logging;

#region References

using System.Linq.Expressions;

using Microsoft.SharePoint.WebControls;

#endregion

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    #region Class

    /// <summary>
    /// Holds no fields, so each method depends only on the web or URL passed to it, and one
    /// instance can serve many calls.
    /// </summary>
    public class SiteCreation
    {

        #region Public Methods AND Functions

      #region UpdateTaskFields

      /// <summary>
      /// Method to create Task fields
      /// </summary>
      /// <exception cref="Exception">Throws exception object if caught error type else nothing</exception>
      public void UpdateTaskFields(SPWeb site)
      {
          // Any failure here, such as a missing Tasks list or a missing root-web content type, is
          // logged and rethrown as a new Exception. Its message is the localized
          // features-not-activated text followed by the original message, and the original
          // exception is not attached.
          try
          {
              // Lets the list and content type changes below be saved without a form digest check.
              // The flag is switched back off only on the success path.
              site.AllowUnsafeUpdates = true;

              #region "CENTRAL Workflow Task CONTENT TYPE"

              #region Variables

              SPList list;
              SPContentType cntWorkflowTaskContentType;

              #endregion

              string strTask = "Tasks";
              // Lists are looked up by title. If no list has that title, the indexer throws and
              // control goes to the catch below.
              list = site.Lists[strTask];
              // Makes the second view in the list's view collection the default. This throws if
              // the list has fewer than two views.
              list.Views[1].DefaultView = true;
              // Each of the five blocks copies a content type from the root web only when the list
              // has none of that name, so running the method again adds no duplicates.
              if (list.ContentTypes["TalbeRen Workflow Task"] == null)
              {
                  cntWorkflowTaskContentType = site.Site.RootWeb.ContentTypes["TalbeRen Workflow Task"];
                  list.ContentTypes.Add(cntWorkflowTaskContentType);
              }

              if (list.ContentTypes["TalbeRen Query File Workflow Task"] == null)
              {
                  cntWorkflowTaskContentType = site.Site.RootWeb.ContentTypes["TalbeRen Query File Workflow Task"];
                  list.ContentTypes.Add(cntWorkflowTaskContentType);
              }

              if (list.ContentTypes["TalbeRen Query File Workflow Review Task"] == null)
              {
                  cntWorkflowTaskContentType = site.Site.RootWeb.ContentTypes["TalbeRen Query File Workflow Review Task"];
                  list.ContentTypes.Add(cntWorkflowTaskContentType);
              }

              if (list.ContentTypes["TalbeRen Shuttle and Data File Workflow Review Task"] == null)
              {
                  cntWorkflowTaskContentType = site.Site.RootWeb.ContentTypes["TalbeRen Shuttle and Data File Workflow Review Task"];
                  list.ContentTypes.Add(cntWorkflowTaskContentType);
              }

              if (list.ContentTypes["TalbeRen Data File Workflow Run Task"] == null)
              {
                  cntWorkflowTaskContentType = site.Site.RootWeb.ContentTypes["TalbeRen Data File Workflow Run Task"];
                  list.ContentTypes.Add(cntWorkflowTaskContentType);
              }

              // A single list update saves every change made above.
              list.Update();
              #endregion

              // Runs on the same web while unsafe updates are still allowed, because it also
              // changes lists and content types.
              CreateFolderContentType(site);
              site.AllowUnsafeUpdates = false;
              // Disposes the web the caller passed in, so the caller must not use that SPWeb after
              // a successful call.
              site.Dispose();
          }
          catch (Exception err)
          {
              Logger.Error("Error occured: ", err);
              string exceptionMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_FeaturesNotActivated) + err.Message;
              throw new Exception(exceptionMessage);
          }
      }

      #endregion

        #region UpdateMyTasksView

      /// <summary>
      /// Method to create create My Task view
      /// </summary>
      /// <exception cref="Exception">Throws exception object if caught error type else nothing</exception>
      public void UpdateMyTasksView(SPWeb site)
      {
          try
          {
              site.AllowUnsafeUpdates = true;

              string strTask = "Tasks";
              SPList list = site.Lists[strTask];

              // Both strings come from the web's own "Core" resources in its language, so the view
              // title lookup and the status value match what a non-English web shows.
              string strMyTask = SPResources.GetLocalizedString(site, "Core", "Tasks_MyTasks");
              string strTasksCompleteStatus = SPResources.GetLocalizedString(site, "Core", "Tasks_Completed");

              // Throws if the list has no view with the localized My Tasks title.
              SPView myTasks = list.Views[strMyTask];
              // CAML filter for items assigned to the current user whose Status differs from the
              // localized completed text, sorted by Status and then Priority.
              myTasks.Query =
                  "<Where><And><Eq><FieldRef Name=\"AssignedTo\" /><Value Type=\"Integer\"><UserID /></Value></Eq>" +
                  "<Neq><FieldRef Name=\"Status\" /><Value Type=\"Text\">" + strTasksCompleteStatus + "</Value></Neq></And></Where>" +
                  "<OrderBy><FieldRef Name=\"Status\" /><FieldRef Name=\"Priority\" /></OrderBy>";

              // The view is saved first, and the list update after it persists the rest of the
              // list.
              myTasks.Update();
              list.Update();
          }
          catch (Exception err)
          {
              Logger.Error("Error occured: ", err);
              string exceptionMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_FeaturesNotActivated) + err.Message;
              throw new Exception(exceptionMessage);
          }
      }
      #endregion

        #region Associate Workflow With content type


#region Assocaition of workflow
      /// <summary>
      /// Method to Associate Workflow With content type
      /// </summary>
      /// <exception cref="Exception">Throws exception object if caught error type else nothing</exception>
      public void AssociateWorkflowWithContentType(SPWeb site)
      {
          try
          {
              site.AllowUnsafeUpdates = true;
              site.Update();

              string strTask = "Tasks";
              SPList tasksListItem = site.Lists[strTask];

              SPListCollection lists = site.Lists;

              bool flag = false;

              // Finds the history list by title, stopping at the first match, and creates it from
              // the WorkflowHistory template if it is absent. Any error in this block is ignored,
              // so the lookup just below decides whether the method fails.
              try
              {
                  foreach (SPList list in lists)
                  {
                      if (list.Title.Equals("CENTRAL Workflow History"))
                      {
                          flag = true;
                          break;
                      }
                  }
                  if (!flag)
                  {
                      site.Lists.Add("CENTRAL Workflow History", string.Empty, SPListTemplateType.WorkflowHistory);
                  }

              }
              catch
              {
              }


              #region Variables

              SPList workflowHistoryList = site.Lists["CENTRAL Workflow History"];
              // Both content types in the TRANSACTION Scripts library receive the same shuttle
              // review workflow.
              ArrayList lst = new ArrayList();
              lst.Add("ShuttleFileDoc");
              lst.Add("MetaInfoShuttleFileDoc");
              SPContentType ctype = null;
              SPWorkflowTemplate workFlowTemplate = null;
              SPWorkflowAssociation workflowAssocation = null;

              #endregion

              Logger.Debug("Associating SHUTTLE Review workflow with ShuttleFileDoc...");
              // Each pass fetches one content type from the library and builds a fresh association
              // from the template, named "TRANSACTION Script Review Workflow" and bound to the
              // Tasks and history lists by title.
              for (int j = 0; (j <= (lst.Count - 1)); j = (j + 1))
              {
                   ctype = lists["TRANSACTION Scripts"].ContentTypes[lst[j].ToString()];
                   // The template is found by its name in the current thread culture.
                   workFlowTemplate = site.WorkflowTemplates.GetTemplateByName("CENTRAL ShuttleReviewWorkflow", CultureInfo.CurrentCulture);
                   workFlowTemplate.AutoStartCreate = true;
                   workflowAssocation = SPWorkflowAssociation.CreateSiteContentTypeAssociation(workFlowTemplate, "TRANSACTION Script Review Workflow", tasksListItem.Title, workflowHistoryList.Title);
                   workflowAssocation.AllowManual = true;
                   workflowAssocation.AutoStartChange = true;
                   workflowAssocation.AutoStartCreate = true;

                   // A new association is added only when the content type has none at all.
                   // Otherwise only the first existing association is examined, whatever workflow
                   // it belongs to. If it is disabled, it is enabled and pushed back through the
                   // library, and the association built above is left unused. Example: one
                   // disabled association means it becomes enabled and nothing is added.
                   if (ctype.WorkflowAssociations.Count == 0)
                   {
                       Logger.Debug("ShuttleFileDoc WorkflowAssociations.Count=0. Adding workflow association.");
                       ctype.AddWorkflowAssociation(workflowAssocation);
                   }
                   else
                   {
                       SPWorkflowAssociation assoc = ctype.WorkflowAssociations[0];
                       if (!assoc.Enabled)
                       {
                           Logger.Debug("ShuttleFileDoc WorkflowAssociations.Count != 0. Just enabling workflow association.");
                           assoc.Enabled = true;
                           lists["TRANSACTION Scripts"].UpdateWorkflowAssociation(assoc);
                           lists["TRANSACTION Scripts"].Update();
                       }
                   }
                   ctype = null;
                   workFlowTemplate = null;
                   workflowAssocation = null;
              }
              Logger.Debug("SHUTTLE Review workflow associated with ShuttleFileDoc.");

              Logger.Debug("Associating Data Review workflow with DataFileDoc...");
              // Same add-or-enable rule as above for the single DataFileDoc content type in the
              // Data Files library, using the data review template.
              ctype = lists["Data Files"].ContentTypes["DataFileDoc"];
              workFlowTemplate = site.WorkflowTemplates.GetTemplateByName("CENTRAL DataReviewWorkflow", CultureInfo.CurrentCulture);
              workFlowTemplate.AutoStartCreate = true;
              workflowAssocation = SPWorkflowAssociation.CreateSiteContentTypeAssociation(workFlowTemplate, "Data File Review Workflow", tasksListItem.Title, workflowHistoryList.Title);
              workflowAssocation.AllowManual = true;
              workflowAssocation.AutoStartChange = true;
              workflowAssocation.AutoStartCreate = true;

              if (ctype.WorkflowAssociations.Count == 0)
              {
                  Logger.Debug("DataFileDoc WorkflowAssociations.Count=0. Adding workflow association.");
                  ctype.AddWorkflowAssociation(workflowAssocation);
              }
              else
              {
                  SPWorkflowAssociation assoc = ctype.WorkflowAssociations[0];
                  if (!assoc.Enabled)
                  {
                      Logger.Debug("DataFileDoc WorkflowAssociations.Count != 0. Just enabling workflow association.");
                      assoc.Enabled = true;
                      lists["Data Files"].UpdateWorkflowAssociation(assoc);
                      lists["Data Files"].Update();
                  }
              }
              Logger.Debug("Data Review workflow associated with DataFileDoc.");

              Logger.Debug("Associating Query Review workflow with QueryFileDoc...");
              // The two content types in the QUERY scripts library that get the query review
              // workflow. The loop below follows the same add-or-enable rule.
              ArrayList lstQuery = new ArrayList();
              lstQuery.Add("QueryFileDoc");
              lstQuery.Add("MetaInfoQueryFileDoc");
              SPContentType ctypeQuery = null;
              SPWorkflowTemplate workFlowTemplateQuery = null;
              SPWorkflowAssociation workflowAssocationQuery = null;

              for (int j = 0; (j <= (lstQuery.Count - 1)); j = (j + 1))
              {
                   ctypeQuery = lists["QUERY scripts"].ContentTypes[lstQuery[j].ToString()];
                   workFlowTemplateQuery = site.WorkflowTemplates.GetTemplateByName("CENTRAL QueryReviewWorkflow", CultureInfo.CurrentCulture);
                   workFlowTemplateQuery.AutoStartCreate = true;
                   workflowAssocationQuery = SPWorkflowAssociation.CreateSiteContentTypeAssociation(workFlowTemplateQuery, "QUERY Script Review Workflow", tasksListItem.Title, workflowHistoryList.Title);
                   workflowAssocationQuery.AllowManual = true;
                   workflowAssocationQuery.AutoStartChange = true;
                   workflowAssocationQuery.AutoStartCreate = true;

                   if (ctypeQuery.WorkflowAssociations.Count == 0)
                   {
                       Logger.Debug("QueryFileDoc WorkflowAssociations.Count=0. Adding workflow association.");
                       ctypeQuery.AddWorkflowAssociation(workflowAssocationQuery);
                   }
                   else
                   {
                       SPWorkflowAssociation assoc = ctypeQuery.WorkflowAssociations[0];
                       if (!assoc.Enabled)
                       {
                           Logger.Debug("QueryFileDoc WorkflowAssociations.Count != 0. Just enabling workflow association.");
                           assoc.Enabled = true;
                           lists["QUERY scripts"].UpdateWorkflowAssociation(assoc);
                           lists["QUERY scripts"].Update();
                       }
                   }
                   ctypeQuery = null;
                   workFlowTemplateQuery = null;
                   workflowAssocationQuery = null;
              }
              Logger.Debug("Query Review workflow associated with QueryFileDoc.");

              site.AllowUnsafeUpdates = false;
              // Disposes the caller's web, as in UpdateTaskFields.
              site.Dispose();
          }
          catch (Exception err)
          {
              Logger.Error("Error occured: ", err);
              string exceptionMessage = SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_FeaturesNotActivated) + err.Message;
              throw new Exception(exceptionMessage);
          }
      }

#endregion
        #endregion

        #region  Adding Event receiver to the tasklist;

      /// <summary>
      /// Method to add event receivers
      /// </summary>
      /// <exception cref="Exception">Throws exception object if caught error type else nothing</exception>
      public void AddEventReceivers(SPWeb site)
      {
          try
          {
              // This event handler is called whenever a task is updated or deleted
              bool insatlleReceiver = false;
              int itemCount = 0;

              itemCount = site.EventReceivers.Count;
              if (itemCount == 0)
              {
                  insatlleReceiver = true;
              }

              itemCount = 1;
              insatlleReceiver = true;

              if (insatlleReceiver)
              {
                  // Receivers are bound by full strong assembly name and class name, so an
                  // assembly with exactly this identity must be deployed for SharePoint to load
                  // the handlers.
                  string asmName = "Talberen.ralneDor.ApplicationPages, Version=10.6.0.0, Culture=neutral, PublicKeyToken=9ebc6ede14ff7b28";
                  string reSiteDeleting = "Talberen.ralneDor.ApplicationPages.WebEventHandler";
                  string reTaskUpdating = "Talberen.ralneDor.ApplicationPages.TaskListEventHandler";

                  site.AllowUnsafeUpdates = true;

                  // Web-level deletion and move events all go to the same web handler class.
                  site.EventReceivers.Add(SPEventReceiverType.WebDeleting, asmName, reSiteDeleting);
                  Logger.Debug("Added Event WebDeleting to site.");

                  //add events to the Task list
                  string strTask = "Tasks";
                  SPList list = site.Lists[strTask];
                  // One task handler class receives both the updating and the deleting events of
                  // the Tasks list.
                  list.EventReceivers.Add(SPEventReceiverType.ItemUpdating, asmName, reTaskUpdating);
                  list.EventReceivers.Add(SPEventReceiverType.ItemDeleting, asmName, reTaskUpdating);
                  Logger.Debug("Added Event ItemUpdating, ItemDeleting to Tasks List.");

                  #region Zip

                  // Throws if the zip list is missing. By then the web and Tasks receivers above
                  // are already registered, so a failure here leaves only part of the registration
                  // in place.
                  SPList zs = site.Lists["CENTRAL Zip Files"];
                  string zReceiver = "Talberen.ralneDor.ApplicationPages.ZipFilesEventHandler";
                  zs.EventReceivers.Add(SPEventReceiverType.ItemAdded, asmName, zReceiver);
                  Logger.Debug("Added Event ItemAdded to Zip Files List.");

                  #endregion

                  // These receivers are added after the zip list ones, so they are skipped if the
                  // zip list lookup fails.
                  site.EventReceivers.Add(SPEventReceiverType.SiteDeleted, asmName, reSiteDeleting);
                  site.EventReceivers.Add(SPEventReceiverType.SiteDeleting, asmName, reSiteDeleting);
                  site.EventReceivers.Add(SPEventReceiverType.WebDeleted, asmName, reSiteDeleting);
                  site.EventReceivers.Add(SPEventReceiverType.WebMoved, asmName, reSiteDeleting);
                  site.EventReceivers.Add(SPEventReceiverType.WebMoving, asmName, reSiteDeleting);
                  Logger.Debug("For Future Use: Added Event SiteDeleted, SiteDeleting, WebDeleted, WebMoved, WebMoving to site.");

                  Logger.Debug("Added Event ItemCheckingOut for RunCompletedDocLib.");

                  site.AllowUnsafeUpdates = false;
              }
              // Disposes the caller's web whenever no exception occurs.
              site.Dispose();
          }
          catch (Exception err)
          {
              Logger.Error("Error occured: ", err);
              throw err;
          }
      }
      #endregion
      #region  Creating Site Groups
      /// <summary>
      /// Opens its own site and web from the URL and disposes both through the using blocks. It
      /// creates role definitions and groups, adds the groups to the quick launch of this web, and
      /// then creates two metadata lists.
      /// </summary>
      public void CreateCustomRoleDefinitionsGroups(string strSiteUrl)
      {
          Logger.Debug("Parameters: strSiteUrl: " + strSiteUrl);
          using (SPSite objContext = new SPSite(strSiteUrl))
          {
              using (SPWeb objWeb = objContext.OpenWeb())
              {
                  try
                  {
                      Logger.Debug("Creation of Role Definitions started");
                      // A root web always owns its role definitions. A subweb that inherits them
                      // gets the definitions created on the site collection's root web instead.
                      if (objWeb.IsRootWeb || objWeb.HasUniqueRoleDefinitions)
                      {
                          Logger.Debug("Site is root web or with unique role definitions");
                          RoleDefinition.CreateRoleDefinitions(objWeb.Url);
                      }
                      else
                      {
                          // The SPSite returned by objWeb.Site belongs to objWeb and is left for
                          // objWeb to release.
                          SPSite rootSiteContext = objWeb.Site;
                          {
                              Logger.Debug("Site is not with unique role definitions..so creating role definitions on site collection");
                              RoleDefinition.CreateRoleDefinitions(rootSiteContext.RootWeb.Url);
                          }
                      }
                      Logger.Debug("Role Definitions created succesfully");

                      Logger.Debug("Creation of Sharepoint Groups started");
                      // Groups follow the same rule, but the test is unique role assignments
                      // rather than unique role definitions.
                      if (objWeb.HasUniqueRoleAssignments)
                      {
                          Logger.Debug("Site has unique role assignments");
                          RALNEDORSPGroups.CreateSPGroups(objWeb.Url);
                      }
                      else
                      {
                          SPSite rootSiteContext = objWeb.Site;
                          {
                              Logger.Debug("Site has inherited role assignments..So creating groups on site collection");
                              RALNEDORSPGroups.CreateSPGroups(rootSiteContext.RootWeb.Url);
                          }
                      }
                      Logger.Debug("Sharepoint Groups created");

                      Logger.Debug("Adding Groups to quick launch...");
                      RALNEDORSPGroups.AddGroupsToQuickLaunch(objWeb.Url);
                      Logger.Debug("Groups added to quick launch.");
                  }
                  catch (Exception err)
                  {
                      Logger.Error("Error occured: ", err);
                      // Any failure in role definitions, groups or quick launch is rethrown with a
                      // fixed prefix and the original message only.
                      throw new Exception("An error has occured while creating custom CENTRAL groups and role definitions" + System.Environment.NewLine + err.Message);
                  }

                  // These calls sit outside the try, so their exceptions reach the caller without
                  // the wrapping above.
                  RoleDefinition.CreateQsDevMetaDataList(objWeb.Url);
                  RoleDefinition.CreateTxDevMetaDataList(objWeb.Url);
              }
          }
          Logger.Debug("Exiting...");
      }

      public bool AddTimerJobConfiguration(string pstrSiteUrl, string pstrUserName)
      {
          TimerJobConfiguration objTimerJobConfiguration = new TimerJobConfiguration();

          // Passes the fixed arguments 3 and 15 ahead of the URL and user name, and returns
          // whatever AddTimerJobConfig reports.
          return objTimerJobConfiguration.AddTimerJobConfig(3, 15, pstrSiteUrl, pstrUserName);
      }

      #endregion

      #region for part-A Rul

      /// <summary>
      /// Changes the version only when the key already exists. A web without it keeps having none,
      /// so CreatePropertyBagforSiteVersion has to run first. All errors, including a null version
      /// failing on ToString, are only logged, and the caller is not told.
      /// </summary>
      public void UpdateSiteVersion(string pstrURL, string version)
      {
          SPSecurity.RunWithElevatedPrivileges(delegate()
          {
              try
              {
                  // The SPSite and SPWeb are opened inside the elevated delegate, so they carry
                  // the elevated identity.
                  using (SPSite spWSite = new SPSite(pstrURL))
                  {
                      using (SPWeb spWeb = spWSite.OpenWeb())
                      {
                          try
                          {
                              spWeb.AllowUnsafeUpdates = true;
                              if (spWeb.Properties.ContainsKey("CentralSiteVersion"))
                              {
                                  spWeb.Properties["CentralSiteVersion"] = version.ToString();
                                  spWeb.Properties.Update();
                              }
                              spWeb.AllowUnsafeUpdates = false;
                          }
                          catch (Exception exc)
                          {
                              Logger.Error("Error on updating CentralSiteVersion :", exc);
                          }
                      }
                  }
              }
              catch (Exception ex)
              {
                  Logger.Error("Error on UpdateSiteVersion  :", ex);
              }


          });
      }

      /// <summary>
      /// Clears the stored version by assigning null and saving, instead of removing the key from
      /// the bag. Nothing happens if the key is absent, and errors are only logged.
      /// </summary>
      public void DeleteSiteVersion(string pstrURL)
      {
          SPSecurity.RunWithElevatedPrivileges(delegate()
          {
              try
              {
                  using (SPSite spWSite = new SPSite(pstrURL))
                  {
                      using (SPWeb spWeb = spWSite.OpenWeb())
                      {
                          try
                          {
                              spWeb.AllowUnsafeUpdates = true;
                              if (spWeb.Properties.ContainsKey("CentralSiteVersion"))
                              {
                                  spWeb.Properties["CentralSiteVersion"] = null;
                                  spWeb.Properties.Update();
                              }
                              spWeb.AllowUnsafeUpdates = false;
                          }
                          catch (Exception exc)
                          {
                              Logger.Error("Error on DeleteSiteVersion CentralSiteVersion :", exc);
                          }
                      }
                  }
              }
              catch (Exception ex)
              {
                  Logger.Error("Error on DeleteSiteVersion  :", ex);
              }
          });
      }

      /// <summary>
      /// Adds the key only when it is missing, so an existing version is never overwritten. Use
      /// UpdateSiteVersion to change it.
      /// </summary>
      public void CreatePropertyBagforSiteVersion(string pstrURL, string version)
      {
          SPSecurity.RunWithElevatedPrivileges(delegate()
          {
              try
              {
                  using (SPSite spWSite = new SPSite(pstrURL))
                  {
                      using (SPWeb spWeb = spWSite.OpenWeb())
                      {
                          try
                          {
                              spWeb.AllowUnsafeUpdates = true;
                              if (!spWeb.Properties.ContainsKey("CentralSiteVersion"))
                              {
                                  spWeb.Properties.Add("CentralSiteVersion", version);
                                  spWeb.Properties.Update();
                              }
                              spWeb.AllowUnsafeUpdates = false;
                          }
                          catch (Exception exc)
                          {
                              Logger.Error("Error on getting CentralSiteVersion :", exc);
                          }
                      }
                  }
              }
              catch (Exception ex)
              {
                  Logger.Error("Error on CreatePropertyBagforSiteVersion  :", ex);
              }
          });
      }
      /// <summary>
      /// Returns the stored version as text. It returns an empty string when the key is missing,
      /// when the web cannot be opened, or when any error occurs, and errors are only logged.
      /// </summary>
      public string GetSiteVersion(string pstrURL)
      {
          string strSiteVersion = string.Empty;

          // RunWithElevatedPrivileges runs the delegate synchronously, so strSiteVersion is
          // already set by the captured closure when the method returns.
          SPSecurity.RunWithElevatedPrivileges(delegate()
          {

              try
              {
                  using (SPSite spWSite = new SPSite(pstrURL))
                  {
                      using (SPWeb spWeb = spWSite.OpenWeb())
                      {
                          try
                          {
                              spWeb.AllowUnsafeUpdates = true;
                              if (!spWeb.Properties.ContainsKey("CentralSiteVersion"))
                              {
                                  strSiteVersion = string.Empty;
                              }
                              else
                              {
                                  strSiteVersion = spWeb.Properties["CentralSiteVersion"].ToString();
                              }
                              spWeb.AllowUnsafeUpdates = false;
                          }
                          catch (Exception exc)
                          {
                              Logger.Error("Error on getting CentralSiteVersion :", exc);
                          }
                      }
                  }
              }
              catch (Exception ex)
              {
                  Logger.Error("Error on CreatePropertyBagforSiteVersion  :", ex);
              }
          }
          );
          return strSiteVersion;
      }


      /// <summary>
      /// Handles the six libraries in a fixed order. A library missing from the web makes the title
      /// lookup throw, so the remaining libraries are skipped.
      /// </summary>
      public void CreateFolderContentType(SPWeb web)
      {
          Logger.Debug("Creating Talberen Folder Content type");
          SetCustomFolderContentType(web, "TRANSACTION Scripts");
          SetCustomFolderContentType(web, "Data Files");
          SetCustomFolderContentType(web, "QUERY scripts");
          SetCustomFolderContentType(web, "QUERY Data Files");
          SetCustomFolderContentType(web, "QUERY Templates");
          SetCustomFolderContentType(web, "Multiple TRANSACTION Scripts");

          Logger.Debug("Created Talberen Folder Content type");

      }

      /// <summary>
      /// The built-in folder type is captured by its localized name before the custom type is
      /// added. Then the custom type is added, the built-in one is removed from the root folder's
      /// new-item order, and finally it is deleted from the list.
      /// </summary>
      private void SetCustomFolderContentType(SPWeb web, string strDocumentLibraryName)

      {
          Logger.Debug("setting Talberen Folder Content type for " + strDocumentLibraryName);
          SPList docCopyLib = web.Lists[strDocumentLibraryName];
          // Reads the localized name of the built-in folder content type so the match also works
          // on non-English webs.
          string sharepointBasicFolder = SPResources.GetLocalizedString(web, "Core", "Folder");

          // Null when the library has no content type with that name. The deletion below is then
          // skipped.
          SPContentType folderCT = docCopyLib.ContentTypes[sharepointBasicFolder];

          AddContentTypeToList("0x012000974B36EC7E4E409CA6E4BBA698D252B4", web, docCopyLib);
          // The built-in folder is hidden before deletion is attempted, so it is already out of
          // the new-item menu even if the deletion fails.
          HideContentTypes(docCopyLib.RootFolder, web, sharepointBasicFolder);

          if (folderCT != null)
          {
              try
              {
                  // A failed deletion is written to the debug log and does not stop the method.
                  docCopyLib.ContentTypes.Delete(folderCT.Id);
                  docCopyLib.Update();
              }
              catch (Exception err)
              {
                  Talberen.ralneDor.Logging.Logger.Debug(err.Message);
              }
          }
          Logger.Debug("Completed Talberen Folder Content type for " + strDocumentLibraryName);

      }

      private void HideContentTypes(SPFolder rootFolder, SPWeb web, string sharepointBasicFolder)
      {
          Logger.Debug("HideContentTypes entering" + rootFolder);

          // Keeps the current visible order and drops every content type whose name equals the
          // localized folder name. Example: an order of Document, Folder and the custom folder
          // type becomes Document and the custom folder type.
          IList<SPContentType> cts = rootFolder.ContentTypeOrder;
          List<SPContentType> visCt = new List<SPContentType>();
          foreach (SPContentType ct in cts)
          {
              if (ct.Name.Equals(sharepointBasicFolder))
              {
                  continue;
              }
              else
              {
                  visCt.Add(ct);
              }
          }
          // The new order takes effect only after the root folder is updated.
          rootFolder.UniqueContentTypeOrder = visCt;
          rootFolder.Update();
          Logger.Debug("Completed HideContentTypes exiting" + visCt);
      }

      /// <summary>
      /// Finds the content type by ID in the root web, which must contain it, because otherwise ct
      /// is null and reading its Name throws. It is added to the list and given its receiver only
      /// when the list has no content type of that name, so a list that already has it is left
      /// unchanged.
      /// </summary>
      private void AddContentTypeToList(string contentTypeId, SPWeb web, SPList list)
      {
          SPContentTypeId spCTId = new SPContentTypeId(contentTypeId);
          // web.Site belongs to the web and is not disposed here.
          SPSite site = web.Site;
          SPContentType ct = site.RootWeb.ContentTypes[spCTId];

          if (list.ContentTypes[ct.Name] == null)
          {

              list.ContentTypesEnabled = true;
              list.ContentTypes.Add(ct);
              list.Update();
              // The receiver is attached to the root-web content type, not to the list copy just
              // added.
              AddEventonconetnttype(ct);
          }
      }

      /// <summary>
      /// Replaces the folder ItemDeleting receiver on the site content type. It deletes at most one
      /// existing receiver, the first one the test below selects, and then adds a new definition
      /// that points to the folder handler class.
      /// </summary>
      private void AddEventonconetnttype(SPContentType contentType)
      {
          try
          {
              string FolderHander = "Talberen.ralneDor.ApplicationPages.TalberenFolderEventHandler";
              string AssemblyName = "Talberen.ralneDor.ApplicationPages, Version=10.6.0.0, Culture=neutral, PublicKeyToken=9ebc6ede14ff7b28";

              //Removing existing EventReceiver
              foreach (SPEventReceiverDefinition evr in contentType.EventReceivers)
              {
                  if (evr.Class != FolderHander && evr.Assembly != AssemblyName)
                  {
                      continue;
                  }
                  evr.Delete();
                  // Update(true) pushes the change to content types derived from this one,
                  // including list copies. The loop breaks right after because the receiver
                  // collection was just changed.
                  contentType.Update(true);
                  break;
              }
              // Add() creates an empty definition that exists only once its class, assembly and
              // type are set and Update is called.
              SPEventReceiverDefinition eventReceiver = contentType.EventReceivers.Add();
              eventReceiver.Class = FolderHander;
              eventReceiver.Assembly = AssemblyName;
              eventReceiver.Type = SPEventReceiverType.ItemDeleting;
              eventReceiver.Update();

              // Pushes the new receiver down to the derived content types, as above.
              contentType.Update(true);
          }
          catch
          {

          }

      }
      #endregion
        #endregion

    }
    #endregion

}
