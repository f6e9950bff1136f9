/*
 * Handles SharePoint list item events: five document receivers forward deletions to shared checks
 * or let them through, two receivers guard deletions and edits, and one unpacks uploaded zip
 * archives into the site. The data dictionary and task receivers cancel an event by setting Cancel
 * and ErrorMessage, based on site admin status, the "CentralAllowFileDelete" app setting, the
 * task's Status and its AssignedTo value. The zip receiver takes a static lock, reads a manifest
 * entry named "XML.Xml" into a DataSet, and for each manifest row extracts the zip entry named by
 * the Base64 form of the row's Url. It then makes sure the target folder exists, clears the old
 * task and workflow and records access when the file already exists, uploads with overwrite,
 * copies the row's other columns into the new item's fields and checks it in. The zip item is
 * deleted only after every row succeeds; any failure cancels the event, logs it and sends an error
 * email naming the file being processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Newtonsoft.Json;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages
{
    #region Event Handlers
    /// <summary>
    /// Defers any cancellation decision to CommonEventFunctions.ItemDeleting, which runs after the
    /// base call.
    /// </summary>
    public class DataTemplateDocEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            CommonEventFunctions.ItemDeleting(properties);
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }
    }

    /// <summary>
    /// Uses the same shared ItemDeleting check as the data template and query template receivers.
    /// </summary>
    public class DataFileDocEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            CommonEventFunctions.ItemDeleting(properties);
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }
    }

    /// <summary>
    /// Unlike the other forwarding receivers, this one calls CommonEventFunctions.QueryItemDeleting
    /// instead of ItemDeleting.
    /// </summary>
    public class QueryFileDocEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            CommonEventFunctions.QueryItemDeleting(properties);
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }
    }

    /// <summary>
    /// Uses the same shared ItemDeleting check as the data template and data file receivers.
    /// </summary>
    public class QueryTemplateDocEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            CommonEventFunctions.ItemDeleting(properties);
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }
    }

    /// <summary>
    /// Only logs and calls the base method, so this receiver never cancels a deletion.
    /// </summary>
    public class QueryInputDocEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemDeleting(properties);

            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }
    }

    /// <summary>
    /// Only site admins may delete data dictionary documents, unless the app setting allows
    /// deletion for everyone.
    /// </summary>
    public class DataDictionaryDocEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            Talberen.ralneDor.Logging.Logger.Debug("site.CurrentUser.IsSiteAdmin = " + properties.ListItem.Web.CurrentUser.IsSiteAdmin.ToString());
            // Deletion goes ahead when the user is a site admin or the setting parses as true. For
            // example, a non-admin with the setting "False" is blocked. A missing key throws from
            // ToString, and a value other than true or false makes Convert.ToBoolean throw a
            // FormatException; neither is caught here.
            if ((!properties.ListItem.Web.CurrentUser.IsSiteAdmin) && (!Convert.ToBoolean((ConfigurationSettings.AppSettings["CentralAllowFileDelete"].ToString().ToLower()))))
            {
                // Cancel together with ErrorMessage stops the delete and shows the localized text
                // to the user.
                properties.Cancel = true;
                properties.ErrorMessage = SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName, () =>
                    Localization.Resources.Talberen_Common.EventHandler_IDM_CannotDeleteDataDictionary);
            }
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }
    }

    /// <summary>
    /// Guards edits and deletions of items in a list titled "Tasks". Events from any other list
    /// pass through untouched.
    /// </summary>
    public class TaskListEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemUpdating(properties);
            Talberen.ralneDor.Logging.Logger.Debug("properties.ListTitle: " + properties.ListTitle);
            // The title match ignores case, so "tasks" and "TASKS" are treated like "Tasks".
            if (properties.ListTitle.Equals("Tasks", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    SPListItem itemTasks = properties.ListItem;
                    SPGroup associatedOwnerGroup = properties.ListItem.Web.AssociatedOwnerGroup;
                    SPUser currentSPUser = properties.ListItem.Web.CurrentUser;
                    string taskStatus = Convert.ToString(itemTasks["Status"]);
                    // AssignedTo comes back as a lookup string such as "12;#Reviewer". Here
                    // IndexOf finds the '#' at 3, and Remove(0, 4) leaves "Reviewer". Without a
                    // '#', position is -1, nothing is removed and the whole string is kept. A null
                    // field gives an empty string.
                    int position = Convert.ToString(itemTasks["AssignedTo"]).IndexOf('#');
                    string createdBy = Convert.ToString(itemTasks["AssignedTo"]).Remove(0, position + 1);
                    string spCurrentUserLoginName = currentSPUser.LoginName;
                    string spCurrentUserName = currentSPUser.Name;
                    bool blnAllowItemDeleting = false;
                    Talberen.ralneDor.Logging.Logger.Debug("spCurrentUserLoginName: " + spCurrentUserLoginName);
                    // Edits made under the system account skip every check below.
                    if (!spCurrentUserLoginName.Equals(@"sharepoint\system", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Site admins may update any task in any state.
                        if (properties.ListItem.Web.CurrentUser.IsSiteAdmin)
                        {
                            blnAllowItemDeleting = true;
                            Talberen.ralneDor.Logging.Logger.Debug("Check IsSiteAdmin blnAllowItemDeleting: " + blnAllowItemDeleting.ToString());
                        }

                        if (!blnAllowItemDeleting)
                        {
                            // A non-admin who matches the assignee by neither login name nor
                            // display name can't edit a task that isn't completed. Completed tasks
                            // are blocked for every non-admin, assignee included, so only the
                            // assignee can update an open task.
                            if ((createdBy.CompareTo(spCurrentUserLoginName) != 0) && (createdBy.CompareTo(spCurrentUserName) != 0) && (!taskStatus.Equals("Completed", StringComparison.InvariantCultureIgnoreCase)))
                            {
                                properties.ErrorMessage = SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName,
                                    () => Localization.Resources.Talberen_Common.EventHandler_IDM_ItemInProgressCreatorCanUpdate);
                                properties.Cancel = true;
                            }
                            else if (taskStatus.Equals("Completed", StringComparison.InvariantCultureIgnoreCase))
                            {
                                properties.ErrorMessage = SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName,
                                    () => Localization.Resources.Talberen_Common.EventHandler_IDM_TaskAlreadyCompleteCannotUpdate);
                                properties.Cancel = true;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, for example a null ListItem or Web, cancels the update and
                    // puts the exception message into the localized error text.
                    Logger.Error("Error occured: ", ex);
                    properties.ErrorMessage = string.Format(SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName,
                        () => Localization.Resources.Talberen_Common.EventHandler_IDM_InternalErrorOccured),
                        ex.Message);
                    properties.Cancel = true;
                }
            }
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
        }


        /// <summary>
        /// A task can always be deleted once its Status is "Completed". Otherwise deletion needs a
        /// site admin or the CentralAllowFileDelete setting.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            base.ItemDeleting(properties);
            SPListItem itemTasks = null;
            try
            {
                itemTasks = properties.ListItem;
                Talberen.ralneDor.Logging.Logger.Debug("properties.ListTitle: " + properties.ListTitle);
                // Only the "Tasks" list is checked, with case ignored; deletions in other lists
                // are never cancelled here.
                if (properties.ListTitle.Equals("Tasks", StringComparison.InvariantCultureIgnoreCase))
                {
                    #region Task List Event Handler
                    string taskStatus = Convert.ToString(itemTasks["Status"]);
                    Talberen.ralneDor.Logging.Logger.Debug("taskStatus: " + taskStatus);
                    if (!taskStatus.Equals("Completed", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Talberen.ralneDor.Logging.Logger.Debug("site.CurrentUser.IsSiteAdmin: " + properties.ListItem.Web.CurrentUser.IsSiteAdmin.ToString());
                        // Same admin-or-setting rule as the data dictionary receiver, applied here
                        // only to tasks that are not completed.
                        if ((!properties.ListItem.Web.CurrentUser.IsSiteAdmin) && (!Convert.ToBoolean((ConfigurationSettings.AppSettings["CentralAllowFileDelete"].ToString().ToLower()))))
                        {
                            properties.ErrorMessage = SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName, () =>
                                Localization.Resources.Talberen_Common.EventHandler_IDM_ItemInProgressCannotDelete);
                            properties.Cancel = true;
                        }
                    }
                    #endregion
                }

            }
            catch (System.Exception ex)
            {
                // An exception while reading the item or the setting cancels the deletion rather
                // than letting it through.
                Logger.Error("Error occured: ", ex);
                properties.ErrorMessage = string.Format(SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName,
                        () => Localization.Resources.Talberen_Common.EventHandler_IDM_InternalErrorOccured),
                        ex.Message);
                properties.Cancel = true;
            }
            Talberen.ralneDor.Logging.Logger.Debug("Exiting...");

        }


    }

    /// <summary>
    /// Runs after a zip file is added to a library, unpacks it into the site and then removes the
    /// zip item.
    /// </summary>
    public class ZipFilesEventHandler : Microsoft.SharePoint.SPItemEventReceiver
    {
        public override void ItemAdded(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");
            base.ItemAdded(properties);

            // Lock to prevent concurrent unzip operations.
            lock (objLock)
            {
                Logger.Debug("Entered lock at:" + DateTime.Now.ToString());
                UnzipAndUploadFiles(properties);
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// A failure partway through leaves the files uploaded from earlier rows in place. It also
        /// keeps the zip item and reports the failure through the event properties and an error
        /// email.
        /// </summary>
        private void UnzipAndUploadFiles(SPItemEventProperties properties)
        {
            Logger.Debug("Entering...");

            ShuttleServices objShuttleServices = null;
            Stream stmReader;

            ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = null;
            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;
            string fileName = string.Empty;

            try
            {
                objShuttleServices = new ShuttleServices();
                // setup SharpZipLib code page as default to IBM 437
                ICSharpCode.SharpZipLib.Zip.ZipStrings.CodePage = 437;

                // Opens the added item's binary content as a zip archive.
                zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(properties.ListItem.File.OpenBinaryStream());
                // If the archive has no "XML.Xml" entry, GetEntry returns null and the IsFile
                // check below throws, which sends control to the outer catch.
                entry = zipFile.GetEntry("XML.Xml");
                using (DataSet objDataSet = new DataSet())
                {
                    // An entry that can't be decompressed leaves the DataSet empty, so no files
                    // are processed but the zip item is still deleted.
                    if (entry.IsFile && entry.CanDecompress)
                    {
                        Logger.Debug("Found Xml file");
                        stmReader = zipFile.GetInputStream(entry);
                        objDataSet.ReadXml(stmReader);
                        Logger.Debug("Read Xml file in data set");
                        stmReader.Flush();
                        stmReader.Close();
                        stmReader.Dispose();
                    }

                    string loggedInUserName = string.Empty;
                    SPFolder objSPFolderTemplateDoc = null;
                    SPListItem itemTemplateDoc = null;
                    SPFile spFileTemplate = null;
                    string strFolderURL = string.Empty;
                    string siteURL = string.Empty;

                    // Each row of each manifest table describes one file: its "Url" is the target
                    // path, and the remaining columns are field values for the uploaded item.
                    foreach (DataTable dtFiles in objDataSet.Tables)
                    {
                        Logger.Debug("Found Table:" + dtFiles.TableName);
                        foreach (DataRow drFile in dtFiles.Rows)
                        {
                            fileName = drFile["Url"].ToString();
                            // Zip entries are stored under the Base64 encoding of the target Url,
                            // so the same encoding has to be used to find them.
                            entry = zipFile.GetEntry(CommonFunctions.Base64Encode(fileName));
                            Stream zipStream = zipFile.GetInputStream(entry);
                            Logger.Debug("Read file from zip in stream:" + fileName);

                            siteURL = properties.ListItem.Web.Url;

                            MemoryStream memStreamTemplateXML = new MemoryStream();
                            try
                            {
                                CommonFunctions.CopyStream(zipStream, memStreamTemplateXML, false);
                                // The copy leaves the buffer at its end; it is uploaded from the start.
                                memStreamTemplateXML.Position = 0;

                                // The folder is everything before the last "/", so
                                // "/sites/x/Lib/Sub/a.xml" gives "/sites/x/Lib/Sub". A Url without
                                // "/" makes LastIndexOf return -1, and Remove then throws and
                                // stops the whole run.
                                strFolderURL = fileName.Remove(fileName.LastIndexOf("/"));
                                string strFileName = Path.GetFileName(strFolderURL);
                                objSPFolderTemplateDoc = properties.ListItem.Web.GetFolder(strFolderURL);
                                if (!objSPFolderTemplateDoc.Exists)
                                {
                                    // Creates the missing folder chain, limited to 6 levels, then
                                    // fetches the folder again so the object used for uploading
                                    // reflects the newly created folder.
                                    SPCommonFunctions.EnsureFolder(strFolderURL, 6, properties.ListItem.Web);
                                    objSPFolderTemplateDoc = properties.ListItem.Web.GetFolder(strFolderURL);
                                }
                                Logger.Debug("Added file information in database");
                                Logger.Debug("Checking folder exist FolderUrl:" + strFolderURL);

                                // When a file already exists at the target path, its task and
                                // workflow are removed and access is recorded. Each of these has
                                // its own catch that only logs, so neither can stop the overwrite.
                                if (properties.ListItem.Web.GetFile(fileName).Exists)
                                {
                                    #region Delete exisitng task and its workflow

                                    try
                                    {
                                        CommonEventFunctions.DeleteAssociatedTaskAndWorkflow(siteURL, fileName);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Logger.Error("Error occured: ", ex);
                                    }
                                    #endregion Delete exisitng task and its workflow
                                    #region Track associated data reference files
                                    try
                                    {
                                        // The user name is looked up once and reused for every
                                        // later row of the same zip.
                                        if (string.IsNullOrEmpty(loggedInUserName))
                                        {
                                            loggedInUserName = SPCommonFunctions.GetLoggedInUserWithoutElevated(siteURL);
                                        }
                                        objShuttleServices.UpdateUploaedFileAccessInformation(siteURL, loggedInUserName, fileName, true, false);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Logger.Error("Error occured: ", ex);
                                    }
                                    #endregion Track associated data reference files
                                    // The existing file is checked out before it is replaced.
                                    objSPFolderTemplateDoc.Files[fileName].CheckOut();
                                }
                                // Read again for each row. A missing or non-numeric setting
                                // throws, and the outer catch stops the run.
                                int fileUploadSleepMilliSec = Convert.ToInt32(ConfigurationSettings.AppSettings["FileUploadSleepMilliSec"].ToString());
                                try
                                {
                                    spFileTemplate = objSPFolderTemplateDoc.Files.Add(fileName, memStreamTemplateXML, true);
                                }
                                catch (System.Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                    System.Threading.Thread.Sleep(2 * fileUploadSleepMilliSec);
                                    // After a failed add, waits twice the configured delay and
                                    // retries once; 500 ms, for example, waits 1000 ms. A second
                                    // failure goes to the outer catch.
                                    spFileTemplate = objSPFolderTemplateDoc.Files.Add(fileName, memStreamTemplateXML, true);
                                }
                                Logger.Debug("File Added to folder, FileName: " + fileName);

                                itemTemplateDoc = spFileTemplate.Item;
                                Logger.Debug("Update metainfo of file started:");

                                #region Update Meta Info

                                // Every column except Url, vti_title and LinkFileName is written,
                                // as a string, to the item field of the same name.
                                foreach (DataColumn column in dtFiles.Columns)
                                {
                                    if (!column.ColumnName.Equals("Url", StringComparison.InvariantCultureIgnoreCase) && !column.ColumnName.Equals("vti_title", StringComparison.InvariantCultureIgnoreCase)
                                        && !column.ColumnName.Equals("LinkFileName", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (drFile[column.ColumnName] != null)
                                        {
                                            bool blnIsTaskDueDate = column.ColumnName.Equals("TaskDueDate", StringComparison.InvariantCultureIgnoreCase);
                                            bool blnIsApprovalDate = column.ColumnName.Equals("ApprovalDate", StringComparison.InvariantCultureIgnoreCase);
                                            // A missing value in the row is DBNull, whose ToString
                                            // is empty. Empty values are written as empty strings
                                            // for ordinary columns, but skipped for TaskDueDate
                                            // and ApprovalDate, so those two fields are left
                                            // unchanged.
                                            if ((!(blnIsTaskDueDate || blnIsApprovalDate)) || (!string.IsNullOrEmpty(drFile[column.ColumnName].ToString())))
                                            {
                                                itemTemplateDoc[column.ColumnName] = drFile[column.ColumnName].ToString();
                                                Logger.Debug("Update metainfo: " + column.ColumnName + " value: " + drFile[column.ColumnName].ToString());
                                            }
                                        }
                                    }
                                }

                                string contentType = string.Empty;
                                try
                                {
                                    // If the manifest table has no ContentType column, the indexer
                                    // throws. contentType then stays empty, and the content type
                                    // switch below is skipped.
                                    contentType = drFile["ContentType"].ToString();
                                }
                                catch
                                {
                                    Logger.Debug("Error in getting content type");
                                }

                                // Switches to "DataFileDoc_stp" only if three things hold: the row
                                // says DataFileDoc, the web's property bag has the
                                // DataFileDoc_Stp_CreatedVer key, and the item's list returns a
                                // content type by that name.
                                if (contentType.Equals("DataFileDoc", StringComparison.InvariantCultureIgnoreCase) && properties.ListItem.Web.Properties.ContainsKey("DataFileDoc_Stp_CreatedVer") && itemTemplateDoc.ParentList.ContentTypes["DataFileDoc_stp"] != null)
                                {
                                    itemTemplateDoc["ContentType"] = "DataFileDoc_stp";

                                    try
                                    {
                                        // A failure to set the fixed content type id is only
                                        // logged, so the item is still saved with the content type
                                        // name set above.
                                        itemTemplateDoc["ContentTypeId"] = "0x0101005925722AF397436E80A261E55958AAEE00A9F5F78C250B414F817495974817ABB900E72F4CC54C3249D2A540A22E5C42E9CB";
                                    }
                                    catch
                                    {
                                        Logger.Debug("Error in clearing content type id");
                                    }
                                }

                                #endregion Update Meta Info
                                try
                                {
                                    // Same one-retry pattern as the upload: wait twice the
                                    // configured delay, then try once more.
                                    itemTemplateDoc.Update();
                                }
                                catch (System.Exception ex)
                                {
                                    Logger.Error("Error occured: ", ex);
                                    System.Threading.Thread.Sleep(2 * fileUploadSleepMilliSec);
                                    itemTemplateDoc.Update();
                                }
                                // Waits the configured delay after saving the item and before
                                // checking its checkout state.
                                System.Threading.Thread.Sleep(fileUploadSleepMilliSec);

                                // Checks in as a major version only when the file is still checked
                                // out, as it is when the existing file was checked out before
                                // being overwritten.
                                if (SPCommonFunctions.IsFileCheckedOut(spFileTemplate))
                                {
                                    spFileTemplate.CheckIn(string.Empty, SPCheckinType.MajorCheckIn);

                                }
                                Logger.Debug("File updated and checkedin FileName: " + fileName);

                                #region Backup and clean up
                                // These references are cleared so the next row starts with nothing
                                // left over from this one; the objects are not disposed here.
                                if (itemTemplateDoc != null)
                                {
                                    itemTemplateDoc = null;
                                }

                                if (spFileTemplate != null)
                                {
                                    spFileTemplate = null;
                                }

                                if (objSPFolderTemplateDoc != null)
                                {
                                    objSPFolderTemplateDoc = null;
                                }
                                #endregion Backup and clean up

                                // The zip entry stream is closed only when the row succeeds, while
                                // the memory buffer is disposed in the finally block either way.
                                zipStream.Flush();
                                zipStream.Close();
                                zipStream.Dispose();
                            }
                            finally
                            {
                                if (memStreamTemplateXML != null)
                                {
                                    memStreamTemplateXML.Dispose();
                                }
                            }
                        }
                    }
                }
                // Reached only after every manifest row has been uploaded and saved, so a zip that
                // fails partway stays in the library.
                properties.ListItem.Delete();
                Logger.Debug("Zip file deleted");
            }
            catch (System.Exception ex)
            {
                // The email names the file being processed when the failure happened, or an empty
                // name if no row had been reached yet.
                Logger.Error("Error occured: ", ex);
                properties.ErrorMessage = string.Format(SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Localization.Resources.Talberen_Common.EventHandler_IDM_InternalErrorOccured),
                    ex.Message);
                properties.Cancel = true;

                string mailBody = string.Format(SPResources.GetLocalizedString(Localization.Resources.Talberen_Common.ResourceManager.BaseName,
                    () => Localization.Resources.Talberen_Common.Messages_IDM_ErrorOccuredWhileUnzipping), fileName);

                SPCommonFunctions.SendErrorEmail(properties.WebUrl, properties.UserLoginName, mailBody, ex.ToString(), true);
            }
            finally
            {
                // Only clears references; the zip archive itself isn't closed in this block.
                if (objShuttleServices != null)
                {
                    objShuttleServices = null;
                }

                if (zipFile != null)
                {
                    zipFile = null;
                }

                if (entry != null)
                {
                    entry = null;
                }
            }

            Logger.Debug("Exiting...");
        }


        /// <summary>
        /// Recursively creates the missing folders from the top down. With "/a/b/c" and depth 2,
        /// where only "/a" exists: "/a/b" is handled at depth 1, "/a" is reached at depth 0 and
        /// returns, then "b" is added under "/a" and "c" under "/a/b". Depth caps how many levels
        /// can be created.
        /// </summary>
        private void EnsureFolder(string pstrParentFolderPath, int pintDepth, SPWeb objSPWeb)
        {
            SPFolder objSPFolder = objSPWeb.GetFolder(pstrParentFolderPath);
            if (pintDepth < 1)
            {
                return;
            }

            if (objSPFolder.Exists)
            {
                return;
            }

            string strFolderName = Path.GetFileName(pstrParentFolderPath);
            string strParentPath = pstrParentFolderPath.Remove(pstrParentFolderPath.LastIndexOf("/"));

            // The assignment inside the argument also lowers the local pintDepth, which is not
            // read again afterwards.
            EnsureFolder(strParentPath, pintDepth = pintDepth - 1, objSPWeb);
            SPFolder objSPFolderParent = objSPWeb.GetFolder(strParentPath);
            objSPFolderParent.SubFolders.Add(strFolderName);
        }
        /// <summary>
        /// Static, so every instance of this receiver in the same process shares it and unzips run
        /// one at a time there.
        /// </summary>
        static object objLock = new object();
    }
    #endregion Event Handlers
}
