/*
 * Backs up every document library of a SharePoint site to a zip file on disk and restores the
 * libraries from that zip. Settings come from the configuration's ConfigurationCollection under
 * the keys LocaleID, SiteURL, BackupLocation and Overwrite, and progress and errors are appended,
 * localized, to its shared StringBuilderLog. Backup writes each file's content into a Temp folder
 * under a generated name and maps the Base64-encoded item URL to that path in a hashtable. It
 * gathers per-library metadata rows into a DataSet saved as xml.xml, then zips everything and
 * deletes Temp. Restore reads that XML back, finds each library by the table name, pulls each
 * file's zip entry by the same Base64 key, uploads it and reapplies its metadata. The site URL
 * inside XML mapping files and string metadata is swapped for the token "#_SiteURL_#" on backup
 * and back to the configured site URL on restore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Microsoft.SharePoint;
using Talberen.ralneDor.Localization;
using System.Data;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using Talberen.ralneDor.Localization.Resources;
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// FilesBackupRestore inherits from IBackupRestore and is used for backing up and restoring file(ralnedor assets).
    /// </summary>
    public class FilesBackupRestore : IBackupRestore
    {
        /// <summary>
        /// Supplies the settings collection and the log StringBuilder that both Backup and Restore
        /// read and append to; it is set only in the constructor.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration = null;
        private string[] aDocLibs = new string[] { "TRANSACTION Scripts", "Data Files", "Supporting Files", 
                "Completed Data Files", "Multiple TRANSACTION Scripts", "QUERY scripts", "QUERY Templates", 
                "Data Dictionaries", "QUERY Data Files", "Multiple QUERY Scripts", "Query Input Files"};

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pobjIBackupRestoreConfiguration"></param>
        public FilesBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            // The configuration is stored as given; every later access goes through
            // ConfigurationCollection and StringBuilderLog, so a null argument only fails when
            // Backup or Restore runs.
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }

        /// <summary>
        /// Gets backup and restore operation name.
        /// It is of Files i.e. documents.
        /// </summary>
        public string Operation
        {
            // This value names the working subfolder and the zip file, and it fills the log
            // templates. For example, with BackupLocation B the zip is B\Documents\Documents.zip
            // and the scratch folder is B\Documents\Temp.
            get { return "Documents"; }
        }


        /// <summary>
        /// Backup file.
        /// </summary>
        public void Backup()
        {
            // The whole backup, including local disk writes and SharePoint reads, runs under the
            // elevated account. BackUpFIles reads its settings before its own try block, so an
            // exception from those reads propagates out of Backup.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                BackUpFIles();

            });
        }

        /// <summary>
        /// Restore file.
        /// </summary>
        public void Restore()
        {
            // The value is declared before the try so that the catch block can still localize its
            // messages; if the conversion below throws, it stays 0.
            uint uintLcid = 0;
            try
            {
                // Convert.ToInt32 turns a null setting into 0, so a missing LocaleID yields locale
                // 0 rather than an exception.
                uintLcid = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
                // The stars template receives a newline, the operation name and another newline as
                // its three format arguments, matching the banner written at the start of backup.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName,() => (Talberen_Settings.BackupRestoreLog_IDM_Stars), uintLcid), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted), uintLcid), Operation));

                // Only the unzip-and-upload step runs elevated; the log lines around it run as the
                // caller.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    UnzipAndUploadFiles(uintLcid);

                });
                // UnzipAndUploadFiles catches and logs its own exceptions, so this completion line
                // is appended after it returns even when it has already logged errors.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted), uintLcid), Operation));
            }
            catch (Exception ex)
            {
                // This catch handles failures outside UnzipAndUploadFiles, such as reading
                // LocaleID or resolving the localized strings.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.IDM_ErrorOccured), uintLcid) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors), uintLcid), Operation));
                Logger.Debug("Exiting...");
            }
        }


        /// <summary>
        /// Backup files of all document libraries.
        /// </summary>
        private void BackUpFIles()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + Operation);
            // Convert.ToInt32 of a null LocaleID gives 0; a value that cannot be parsed throws
            // here, outside any try in this method.
            uint uintLcid = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);
            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_Stars), uintLcid), Environment.NewLine, Operation, Environment.NewLine));
            objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_BackupStarted), uintLcid), Operation));
            // ToString on these settings throws if the key yields null, and nothing in this method
            // catches it.
            string mstrSiteUrl = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
            string mstrBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
            // Backup and restore build the same paths from BackupLocation and Operation, so
            // restore finds the zip where backup left it.
            string strTempDirectoryPath = Path.Combine(mstrBackupLocation, Operation);
            Logger.Debug("Site Url " + mstrSiteUrl + "Path " + mstrBackupLocation + "Directory path " + strTempDirectoryPath);
            // Directory.CreateDirectory creates any missing parent folders as well, so
            // BackupLocation itself does not have to exist.
            if (!Directory.Exists(strTempDirectoryPath))
            {
                Logger.Debug("Directory path " + strTempDirectoryPath + "does not exist.");
                Directory.CreateDirectory(strTempDirectoryPath);
            }
            // Temp holds the uncompressed files only while the backup runs; the zip lies beside it
            // in the Documents folder, so removing Temp later does not remove the zip.
            string strTempFolderPath = Path.Combine(strTempDirectoryPath, "Temp");
            string strZipfilePath = Path.Combine(strTempDirectoryPath, Operation + ".zip");
            string strXmlPath = Path.Combine(strTempFolderPath, "xml.xml");
            Logger.Debug("Temp folder path " + strTempFolderPath + "Zip file path " + strZipfilePath + "Xml path " + strXmlPath);
            if (!Directory.Exists(strTempFolderPath))
            {
                Logger.Debug("Temp folder path " + strTempFolderPath + "does not exist.");
                Directory.CreateDirectory(strTempFolderPath);
            }
            // SPSite and SPWeb are disposed by these using blocks, and every list, item and file
            // read below depends on them staying open.
            using (SPSite objSPSite = new SPSite(mstrSiteUrl))
            {
                using (SPWeb objSPWeb = objSPSite.OpenWeb())
                {
                    // Only libraries of base type DocumentLibrary are backed up, regardless of
                    // title.
                    SPListCollection objSPListCollection = objSPWeb.GetListsOfType(SPBaseType.DocumentLibrary);
                    // The hashtable maps each zip entry name to the local file to store under it:
                    // a Base64-encoded item URL for each file, plus "xml.xml" for the metadata.
                    Hashtable objHashtable = new Hashtable();
                    // Each library becomes one table in this DataSet, named by the library title,
                    // which restore uses to find the target library.
                    DataSet objDataSet = new DataSet();
                    DataTable objDataTableTempMetaInfo = null;
                    SPFieldCollection objFieldColl = null;
                    try
                    {
                        // Each library has its own try, so a failure in one is logged and the loop
                        // goes on with the next. Hashtable entries added for that library before
                        // the failure stay, but its table is not added.
                        foreach (SPList objSPList in objSPListCollection)
                        {
                            try
                            {
                                objFieldColl = objSPList.Fields;
                                // The table's columns are fixed here from the library's fields
                                // before any rows are added; CreateMetaInfoTable fills values only
                                // into these columns.
                                objDataTableTempMetaInfo = CreateMetaInfoDatatable(objFieldColl, objSPList.Title);

                                // This writes the library's files into Temp, adds them to the
                                // hashtable and appends one metadata row per item to the table.
                                WriteFilesAndFolder(mstrSiteUrl, strTempFolderPath, objHashtable, objDataTableTempMetaInfo, objSPList);

                                // DataSet.Tables.Add throws if a table with the same name is
                                // already present; the per-library catch would log it.
                                objDataSet.Tables.Add(objDataTableTempMetaInfo);
                                // Clearing these references only prepares the loop for the next
                                // library; nothing else reads them.
                                if (objFieldColl != null)
                                {
                                    objFieldColl = null;
                                }
                                if (objDataTableTempMetaInfo != null)
                                {
                                    objDataTableTempMetaInfo = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only the error is logged here; the backup continues, and the
                                // completed line later reports no errors for this library.
                                Logger.Error("Error occured: ", ex);
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.IDM_ErrorOccured), uintLcid) + ex.Message);
                            }
                        }
                        // A leftover xml.xml from an earlier run is removed before the new
                        // metadata is written.
                        if (File.Exists(strXmlPath))
                        {
                            Logger.Debug("Xml Path" + strXmlPath + "exists.");
                            File.Delete(strXmlPath);
                        }
                        // WriteXml is called without a schema, so the file holds only the data of
                        // every library table.
                        objDataSet.WriteXml(strXmlPath);
                        objDataSet.Dispose();
                        Logger.Debug("Xml file " + strXmlPath + "created successfully.");
                        // The metadata file is added under its bare file name, while every data
                        // file is keyed by its Base64-encoded URL.
                        objHashtable.Add(Path.GetFileName(strXmlPath), strXmlPath);
                        // The zip is built from the hashtable entries, and Temp is deleted only
                        // after the zip has been written.
                        ZipFiles(strTempFolderPath, strZipfilePath, objHashtable);
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted), uintLcid), Operation));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error occured: ", ex);
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.IDM_ErrorOccured), uintLcid) + ex.Message);
                        objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors), uintLcid), Operation));
                    }
                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Create meta info and return datatable.
        /// </summary>
        /// <param name="objSPFieldCollection"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private DataTable CreateMetaInfoDatatable(SPFieldCollection objSPFieldCollection, string str)
        {
            Logger.Debug("Entering...");
            // The table name is the library title passed in, and restore matches libraries on this
            // name.
            DataTable dtbl = new DataTable(str);
            Logger.Debug("DataTable created successfully.");
            // Url is always the first column; it holds the item URL, which is also the Base64
            // source of the file's zip entry name.
            dtbl.Columns.Add("Url");
            int intTotalFields = 0;
            // If reading Count throws, the error is ignored and the count stays 0. The table then
            // holds only Url plus the two user columns added below.
            try
            {
                intTotalFields = objSPFieldCollection.Count;
                Logger.Debug("Found Fileds" + intTotalFields + " in document library " + str);
            }
            catch
            {

            }
            // Example: a library whose only writable fields are Title and Category yields columns
            // Url, Title, Category, Created_x0020_By and Editor.
            for (int intCounter = 0; intCounter < intTotalFields; intCounter++)
            {
                // Read-only fields are skipped, so values that SharePoint computes are not backed
                // up and are not written back on restore.
                if (!(objSPFieldCollection[intCounter].ReadOnlyField))
                {
                    // Field columns are typed object so that each value keeps its original type in
                    // the DataSet; user columns later hold login names instead.
                    dtbl.Columns.Add(objSPFieldCollection[intCounter].InternalName, typeof(object));
                }
            }

            // These two columns are added even when the library has no writable field with these
            // names, because restore reads both on every row to resolve the author and the editor.
            if (!dtbl.Columns.Contains("Created_x0020_By"))
            {
                dtbl.Columns.Add("Created_x0020_By");
            }
            Logger.Debug("Created By column added.");
            if (!dtbl.Columns.Contains("Editor"))
            {
                dtbl.Columns.Add("Editor");
            }
            Logger.Debug("Modified By column added.");
            return dtbl;
        }


        /// <summary>
        /// Write information of file in temp folder and folder also created if needed.
        /// </summary>
        /// <param name="mstrSiteUrl"></param>
        /// <param name="strTempFolderPath"></param>
        /// <param name="objHashtable"></param>
        /// <param name="dtblTempMetaInfo"></param>
        /// <param name="pobjSPList"></param>
        private void WriteFilesAndFolder(string mstrSiteUrl, string strTempFolderPath, Hashtable objHashtable, DataTable dtblTempMetaInfo, SPList pobjSPList)
        {
            Logger.Debug("Entering...");
            SPListItemCollection objSPListItemCollection = pobjSPList.Items;
            SPListItem objSPListItem = null;
            string strItemRelativeURL = string.Empty;
            string strItemNameLocal = string.Empty;
            // The item count is read once before the loop, and items are fetched by index from the
            // same collection.
            int intItemCounter = objSPListItemCollection.Count;
            Logger.Debug("Item count " + intItemCounter);
            for (int i = 0; i < intItemCounter; i++)
            {
                objSPListItem = objSPListItemCollection[i];
                // Item.Url is relative to the web, and this same string is stored in the Url
                // column and Base64-encoded as the zip key.
                strItemRelativeURL = objSPListItem.Url;
                // A unique suffix is inserted before the extension so that files with the same name
                // in different folders or libraries do not overwrite each other in Temp. For
                // example, "a.xml" becomes "a<suffix>.xml".
                strItemNameLocal = Path.Combine(strTempFolderPath, Path.GetFileNameWithoutExtension(strItemRelativeURL) + Guid.NewGuid().ToString("N") + Path.GetExtension(strItemRelativeURL));
                Logger.Debug("Item Relative url " + strItemRelativeURL + "item name local" + strItemNameLocal);
                // Hashtable.Add throws on a duplicate key, which ends this library's loop and is
                // logged by the caller's per-library catch.
                objHashtable.Add(CommonFunctions.Base64Encode(strItemRelativeURL), strItemNameLocal);

                // The file type is chosen from the extension. The three mapping types are XML
                // files whose site URLs must be tokenized, and any other type is copied byte for
                // byte.
                switch (CommonFunctions.GetFileTypeFromExtension(strItemRelativeURL))
                {
                    case EnuFileType.RESOURCEFILE:
                    case EnuFileType.WORKBOOK:
                    case EnuFileType.CUSTOM_OBJECT:
                        UpdateXMLFile(mstrSiteUrl, objSPListItem, strItemNameLocal);
                        break;
                    default:
                        // OpenBinary loads the whole file into memory before it is written to
                        // Temp.
                        File.WriteAllBytes(strItemNameLocal, objSPListItem.File.OpenBinary());
                        break;
                }
                // The metadata row is added only after the file is written, so a file that fails
                // to write gets no row.
                CreateMetaInfoTable(mstrSiteUrl, dtblTempMetaInfo, objSPListItem, strItemRelativeURL);
            }
            Logger.Debug("Exiting...");
        }


        /// <summary>
        /// Update Xml file that url replaced with site url token.
        /// </summary>
        /// <param name="strSiteURL"></param>
        /// <param name="objSPListItem"></param>
        /// <param name="pstrTempItemNameLocal"></param>
        private void UpdateXMLFile(string strSiteURL, SPListItem objSPListItem, string pstrTempItemNameLocal)
        {
            DataSet objTempMappingSet = new DataSet();
            // The file must hold XML that DataSet can read. Its first table must have FilePath and
            // LinkFileName columns, or the row loop throws.
            objTempMappingSet.ReadXml(objSPListItem.File.OpenBinaryStream());
            // Tables[0] throws if the XML yields no table; the exception reaches the per-library
            // catch in BackUpFIles.
            DataTable objTempMappingTable = objTempMappingSet.Tables[0];
            string strTempVal = string.Empty;
            foreach (DataRow dr in objTempMappingTable.Rows)
            {
                strTempVal = dr["FilePath"].ToString();
                // String.Replace is ordinal and case-sensitive. With site URL S, "S/Data
                // Files/x.csv" becomes "#_SiteURL_#/Data Files/x.csv", while a differently cased
                // copy of S is left as it is.
                strTempVal = strTempVal.Replace(strSiteURL, "#_SiteURL_#");
                dr["FilePath"] = strTempVal;
                strTempVal = dr["LinkFileName"].ToString();
                strTempVal = strTempVal.Replace(strSiteURL, "#_SiteURL_#");
                dr["LinkFileName"] = strTempVal;
            }

            // Accepting changes marks the rows unchanged; WriteXml below writes current values
            // either way.
            objTempMappingTable.AcceptChanges();
            objTempMappingSet.AcceptChanges();
            // The rewritten XML, not the original bytes, goes to the local path that the hashtable
            // already maps for this item.
            objTempMappingSet.WriteXml(pstrTempItemNameLocal);
        }


        /// <summary>
        /// Zip all files in temp folder and delete temp folder.
        /// </summary>
        /// <param name="strTempFolderPath"></param>
        /// <param name="strZipfilePath"></param>
        /// <param name="objHashtable"></param>
        private void ZipFiles(string strTempFolderPath, string strZipfilePath, Hashtable objHashtable)
        {
            // Deleting an existing zip first makes the new archive hold only this run's entries.
            if (File.Exists(strZipfilePath))
            {
                Logger.Debug("Zip file Path" + strZipfilePath + "exists.");
                File.Delete(strZipfilePath);
            }
            // The hashtable's keys are the entry names that restore later looks up: Base64 URLs
            // for files and xml.xml for the metadata.
            ZipBase.ZipDiskFile(objHashtable, strZipfilePath);
            Logger.Debug("Zip file " + strZipfilePath + "zipped successfully.");
            // Files are deleted one by one with errors ignored, so one locked file does not stop
            // the others. The recursive Directory.Delete that follows then removes the folder and
            // whatever is left in it.
            if (Directory.Exists(strTempFolderPath))
            {
                Logger.Debug("Temp folder path" + strTempFolderPath + "exists.");
                DirectoryInfo objTempDirectoryInfo = new DirectoryInfo(strTempFolderPath);
                FileInfo[] objFiles = objTempDirectoryInfo.GetFiles();
                foreach (FileInfo objFile in objFiles)
                {
                    try
                    {
                        File.Delete(objFile.FullName);
                        Logger.Debug("File " + objFile.FullName + "deleted successfully.");
                    }
                    catch
                    {
                    }
                }
                // An exception here propagates to the backup's outer catch, which logs the backup
                // as completed with errors even though the zip already exists.
                Directory.Delete(strTempFolderPath, true);
                Logger.Debug("Folder path " + strTempFolderPath + "deleted successfully.");

            }
        }


        /// <summary>
        /// Create meta info table datawise.
        /// </summary>
        /// <param name="mstrSiteUrl"></param>
        /// <param name="dtblTempMetaInfo"></param>
        /// <param name="objSPListItem"></param>
        /// <param name="pstrItemRelativeURL"></param>
        private void CreateMetaInfoTable(string mstrSiteUrl, DataTable dtblTempMetaInfo, SPListItem objSPListItem, string pstrItemRelativeURL)
        {
            Logger.Debug("Entering...");
            // The row is built completely before it is added to the table; columns without a
            // usable value stay DBNull.
            DataRow objDataRowMetaInfo = dtblTempMetaInfo.NewRow();
            objDataRowMetaInfo["Url"] = pstrItemRelativeURL;
            string strTemp = string.Empty;
            SPField objSPField = null;
            // Each column name is looked up directly on the item, so column names must be names
            // the item indexer accepts.
            foreach (DataColumn colInner in dtblTempMetaInfo.Columns)
            {
                Logger.Debug("Columk name : " + colInner.ColumnName);
                // Url was set above from the item URL rather than from a field, so it is skipped
                // here.
                if (colInner.ColumnName.Equals("Url", StringComparison.InvariantCultureIgnoreCase))
                    continue;
                else if ((objSPListItem[colInner.ColumnName]) != null)
                {
                    // Null values and values whose string form is empty are left as DBNull, so
                    // restore treats them as absent.
                    if (!string.IsNullOrEmpty(objSPListItem[colInner.ColumnName].ToString()))
                    {
                        objSPField = objSPListItem.Fields.GetField(colInner.ColumnName);
                        // User fields are stored as the login name of the resolved user rather
                        // than as the raw lookup value, so restore can resolve them again against
                        // the target site.
                        if (objSPField is SPFieldUser)
                        {
                            // If GetUser returns null, reading LoginName throws, and the exception
                            // ends this library's loop in the caller.
                            objDataRowMetaInfo[colInner.ColumnName] = SPCommonFunctions.GetUser(objSPListItem, objSPListItem.Fields.GetFieldByInternalName(colInner.ColumnName)).LoginName;
                        }
                        else
                        {
                            object objTempMetaInfoValue = objSPListItem[colInner.ColumnName];
                            // Only string values are tokenized; numbers, dates and other types are
                            // stored unchanged.
                            if (objTempMetaInfoValue is string)
                            {
                                strTemp = objTempMetaInfoValue.ToString();
                                strTemp = strTemp.Replace(mstrSiteUrl, "#_SiteURL_#");
                                objDataRowMetaInfo[colInner.ColumnName] = strTemp;
                            }
                            else
                            {
                                objDataRowMetaInfo[colInner.ColumnName] = objTempMetaInfoValue;
                            }
                        }
                    }
                }
            }
            Logger.Debug("Meta info updated successfully for file" + mstrSiteUrl + pstrItemRelativeURL);
            // The row is added only after every column is filled; an exception before this point
            // leaves no row for the item.
            dtblTempMetaInfo.Rows.Add(objDataRowMetaInfo);
        }


        /// <summary>
        /// Unzip and upload the files.
        /// </summary>
        /// <param name="puintLcid"></param>
        private void UnzipAndUploadFiles(uint puintLcid)
        {
            Logger.Debug("Entering...");
            string mstrSiteUrl = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
            string mstrBackupLocation = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
            string strTempDirectoryPath = Path.Combine(mstrBackupLocation, Operation);
            // Convert.ToBoolean of a null setting gives false, so a missing Overwrite setting
            // means existing files are skipped.
            bool blnOverWrite = Convert.ToBoolean(objBackupRestoreConfiguration.ConfigurationCollection["Overwrite"]);
            string strTempFolderPath = Path.Combine(strTempDirectoryPath, "Temp");
            string strZipfilePath = Path.Combine(strTempDirectoryPath, Operation + ".zip");
            string strXmlPath = Path.Combine(strTempFolderPath, "\\xml.xml");
            Logger.Debug("Site url " + mstrSiteUrl + "Path " + mstrBackupLocation + "Directory path " + strTempDirectoryPath + "Overwrite" + blnOverWrite + "Temp folder path " + strTempFolderPath + "ZIp file path " + strZipfilePath + "Xml path" + strXmlPath);
            ShuttleServices objShuttleServices = null;
            ZipFile zipFile = null;
            ZipEntry zipEntry = null;
            FileStream zipFileStream = null;
            try
            {
                objShuttleServices = new ShuttleServices();
                // ZipStrings.CodePage is a static SharpZipLib setting; entry names are read with
                // code page 437 for this and any later zip use in the process.
                ZipStrings.CodePage = 437;
                // FileMode.Open throws if the backup zip is missing; the catch below logs it as a
                // restore completed with errors.
                zipFileStream = new FileStream(strZipfilePath, FileMode.Open);
                zipFile = new ZipFile(zipFileStream);
                // If no matching entry is found, GetEntry returns null and the IsFile test below
                // throws, which the outer catch logs.
                zipEntry = zipFile.GetEntry("XML.Xml");
                Logger.Debug("Zip entry created successfully.");
                DataSet objDataSet = new DataSet();
                try
                {
                    // If the entry cannot be decompressed, the DataSet stays empty, no library is
                    // restored, and no error is logged.
                    if (zipEntry.IsFile && zipEntry.CanDecompress)
                    {
                        Logger.Debug("Zip entry is file and zipentry can compress is true.");
                        Stream objStream = zipFile.GetInputStream(zipEntry);
                        // The XML carries no schema, so the DataSet infers its tables and columns
                        // from the data; each table is one backed-up library.
                        objDataSet.ReadXml(objStream);
                        objStream.Flush();
                        objStream.Close();
                        objStream.Dispose();
                    }

                    // The web is opened from the configured site URL, and RestoreFilesAndFolder
                    // uses its Url as the base for every file URL.
                    using (SPSite objSPSite = new SPSite(mstrSiteUrl))
                    {
                        using (SPWeb objSPWeb = objSPSite.OpenWeb())
                        {
                            // Unsafe updates are allowed so that the uploads, item updates and
                            // check-ins below can run inside this request without form digest
                            // checks.
                            objSPWeb.AllowUnsafeUpdates = true;
                            foreach (DataTable dtbl in objDataSet.Tables)
                            {
                                Logger.Debug("Iterate For table " + dtbl.TableName);
                                // Libraries are matched by title only; a library missing on the
                                // target site is logged and skipped rather than created.
                                SPList objSPList = SPCommonFunctions.GetDocumentLibraryIfExistByTitle(mstrSiteUrl, dtbl.TableName);
                                if (objSPList == null)
                                {
                                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_SkipDocLibRestore), puintLcid), dtbl.TableName));
                                    continue;
                                }

                                // Failures for single files are caught inside this call, so one
                                // bad file does not stop the other libraries.
                                RestoreFilesAndFolder(puintLcid, mstrSiteUrl, blnOverWrite, objShuttleServices, zipFile, dtbl, objSPWeb);

                            }

                            // This reset runs only when every table is handled without an
                            // exception; the SPWeb is disposed in either case.
                            objSPWeb.AllowUnsafeUpdates = false;
                        }
                    }
                }
                finally
                {
                    // The DataSet is disposed whether or not the SharePoint work throws.
                    if (objDataSet != null)
                        objDataSet.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.IDM_ErrorOccured), puintLcid) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors), puintLcid), Operation));
            }
            finally
            {
                // Of these references, only the file stream holds a resource that is released
                // here; the others are just set to null.
                if (objShuttleServices != null)
                {
                    objShuttleServices = null;
                }
                if (zipFile != null)
                {
                    zipFile = null;
                }
                if (zipEntry != null)
                {
                    zipEntry = null;
                }
                // Closing the stream releases the backup zip on disk.
                if (zipFileStream != null)
                {
                    zipFileStream.Close();
                    zipFileStream.Dispose();
                }
            }
        }


        /// <summary>
        /// Restore file and folder.
        /// </summary>
        /// <param name="puintLcid"></param>
        /// <param name="mstrSiteUrl"></param>
        /// <param name="blnOverWrite"></param>
        /// <param name="objShuttleServices"></param>
        /// <param name="zipFile"></param>
        /// <param name="pdtbl"></param>
        /// <param name="pobjSPWeb"></param>
        private void RestoreFilesAndFolder(uint puintLcid, string mstrSiteUrl, bool blnOverWrite, ShuttleServices objShuttleServices, ZipFile zipFile, DataTable pdtbl, SPWeb pobjSPWeb)
        {
            Logger.Debug("Entering...");
            SPFolder objFolderURLPicked = null;
            SPListItem spListItemFile = null;
            SPFile spFile = null;
            string strFolderName = string.Empty;
            string strFolderURL = string.Empty;
            string strTempSiteUrl = mstrSiteUrl;
            string strFileUrl = string.Empty;
            string strDocCreatedBy = string.Empty;
            string strDocModifiedBy = string.Empty;
            string strFormattedSPUser = string.Empty;
            object objMetaInfoValue = null;
            SPUser objSPUserCreatedBy = null;
            SPUser objSPUserModifiedBy = null;
            ZipEntry ze = null;
            // Each row describes one file: Url holds its web-relative URL and the other columns
            // hold its saved field values.
            foreach (DataRow dr in pdtbl.Rows)
            {
                strFileUrl = dr["Url"].ToString();
                Logger.Debug("FIle Url : " + strFileUrl);
                // The entry name is built with the same Base64 encoding used as the hashtable key
                // at backup, so each row finds its own file.
                ze = zipFile.GetEntry(CommonFunctions.Base64Encode(strFileUrl));
                Logger.Debug("Zip entry Created.");
                // A row with no matching entry is skipped silently, with nothing logged.
                if (ze == null)
                    continue;
                Stream tempStream = zipFile.GetInputStream(ze);
                Logger.Debug("Stream file created");
                // The stored relative URL is joined to the target web's URL, so files land in the
                // web opened for restore even when SiteURL differs from the source site.
                strTempSiteUrl = pobjSPWeb.Url;
                // After this, strFileUrl is absolute, and the log lines and the catch below report
                // the absolute URL.
                strFileUrl = CommonFunctions.CombineUrl(strTempSiteUrl, strFileUrl);
                try
                {
                    Logger.Debug("Found file to restore :" + strFileUrl);
                    using (MemoryStream fileToUpload = new MemoryStream())
                    {
                        // GetFile returns an object even when no file exists at the URL; Exists
                        // tells the two cases apart.
                        spFile = pobjSPWeb.GetFile(strFileUrl);
                        if (spFile.Exists)
                        {
                            Logger.Debug("SPFile exists.");
                            // With overwrite on, an existing file is checked out before it is
                            // replaced; with it off, the file is left as it is and the skip is
                            // logged.
                            if (blnOverWrite)
                            {
                                Logger.Debug("Update access info and checkout file:" + strFileUrl + " as already exists and overwrite is allowed");
                                // CheckOut throws if the file is already checked out; the per-file
                                // catch then logs the error and nothing is uploaded for this row.
                                spFile.CheckOut();
                            }
                            else
                            {
                                // This continue moves on to the next row without closing
                                // tempStream.
                                Logger.Debug("Skip file:" + strFileUrl + " as already exists and overwrite is not allowed");
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_SkipFileRestore), puintLcid), strFileUrl));
                                continue;
                            }
                        }
                        DataSet objTempMapingSet = null;
                        // The mapping types must match those tokenized at backup, so the token is
                        // replaced only in files that had it inserted.
                        switch (CommonFunctions.GetFileTypeFromExtension(strFileUrl))
                        {
                            case EnuFileType.CUSTOM_OBJECT:
                            case EnuFileType.RESOURCEFILE:
                            case EnuFileType.WORKBOOK:
                                objTempMapingSet = UpdateStream(tempStream, mstrSiteUrl);
                                objTempMapingSet.WriteXml(fileToUpload);
                                break;
                        }
                        // An empty buffer here means no mapping conversion took place, so the raw
                        // entry bytes are copied. A mapping file has already been rewritten into
                        // the buffer, and its zip stream is not read again.
                        if (fileToUpload.Length == 0)
                        {
                            CommonFunctions.CopyStream(tempStream, fileToUpload, false);
                        }
                        // Both writes leave the buffer at its end; it is uploaded from the start.
                        fileToUpload.Position = 0;

                        // Example: ".../Data Files/Sub/a.csv" gives the folder URL ".../Data
                        // Files/Sub" and the folder name "Sub".
                        strFolderURL = strFileUrl.Remove(strFileUrl.LastIndexOf("/"));
                        Logger.Debug("Folder Url" + strFolderURL);
                        strFolderName = Path.GetFileName(strFolderURL);
                        Logger.Debug("Folder Name : " + strFolderName);
                        // GetFolder returns an object even for a missing folder, so Exists decides
                        // whether the path must be created first.
                        objFolderURLPicked = pobjSPWeb.GetFolder(strFolderURL);
                        if (!(objFolderURLPicked.Exists))
                        {
                            Logger.Debug("Folder exists.");
                            // Up to six missing folder levels are created, starting from the
                            // deepest existing parent.
                            EnsureFolder(strFolderURL, 6, pobjSPWeb, null);
                            objFolderURLPicked = pobjSPWeb.GetFolder(strFolderURL);
                        }
                        // Both columns exist in every backed-up table, because
                        // CreateMetaInfoDatatable adds them. An unset value reads as an empty
                        // string.
                        strDocCreatedBy = dr["Created_x0020_By"].ToString();
                        strDocModifiedBy = dr["Editor"].ToString();
                        objSPUserCreatedBy = SPCommonFunctions.GetSPUserFromName(pobjSPWeb, strDocCreatedBy);
                        objSPUserModifiedBy = SPCommonFunctions.GetSPUserFromName(pobjSPWeb, strDocModifiedBy);
                        Logger.Debug("Created By " + strDocCreatedBy + "Modified By " + strDocModifiedBy);
                        // If the editor cannot be resolved, the creator is used for both; if
                        // neither resolves, the upload branch below runs as the current account.
                        if (objSPUserModifiedBy == null)
                        {
                            objSPUserModifiedBy = objSPUserCreatedBy;
                        }
                        if (objSPUserCreatedBy != null && !spFile.Exists)
                        {
                            Logger.Debug("User Created is not null.");
                            // With a known creator, a new file gets the original author and editor
                            // but both timestamps are set to now. This overload has no overwrite
                            // flag, so an existing file (overwrite allowed) is uploaded below.
                            spFile = objFolderURLPicked.Files.Add(strFileUrl, fileToUpload, objSPUserCreatedBy, objSPUserModifiedBy, DateTime.Now, DateTime.Now);
                        }
                        else
                        {
                            // Otherwise the file is uploaded with overwrite as the running account,
                            // and without a resolvable creator the log records which user stood in
                            // for the missing one.
                            spFile = objFolderURLPicked.Files.Add(strFileUrl, fileToUpload, true);
                            // The log records the logged-in user that stands in for the unresolved
                            // creator, together with the saved creator name.
                            if (objSPUserCreatedBy == null)
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_CreateByNotFound), puintLcid), SPCommonFunctions.GetLoggedInUser(strTempSiteUrl), strDocCreatedBy));
                        }
                        Logger.Debug("File Uploaded successfully.");
                        // The file may already be checked out from the overwrite path, so a failed
                        // CheckOut is ignored and the metadata update goes ahead.
                        try
                        {
                            spFile.CheckOut();
                        }
                        catch
                        {
                        }
                        // Fields are set on the uploaded file's list item and saved together by
                        // one Update call after the loop.
                        spListItemFile = spFile.Item;
                        foreach (DataColumn column in pdtbl.Columns)
                        {
                            // These columns are never written back: Url is the key, and the other
                            // two are excluded by name.
                            if (column.ColumnName.Equals("Url", StringComparison.InvariantCultureIgnoreCase) ||
                                column.ColumnName.Equals("vti_title", StringComparison.InvariantCultureIgnoreCase) ||
                                column.ColumnName.Equals("LinkFileName", StringComparison.InvariantCultureIgnoreCase))
                                continue;
                            // A DataRow returns DBNull rather than null for an unset column. Such
                            // a value is filtered by the empty-string test below, because DBNull
                            // converts to an empty string.
                            if (dr[column.ColumnName] != null)
                            {
                                // TaskDueDate and ApprovalDate are skipped by name whatever their
                                // value.
                                bool blnIsLinkType = column.ColumnName.Equals("TaskDueDate", StringComparison.InvariantCultureIgnoreCase) | column.ColumnName.Equals("ApprovalDate", StringComparison.InvariantCultureIgnoreCase);
                                if (blnIsLinkType)
                                    continue;
                                // Only columns with a non-empty value are written, so unset fields
                                // keep whatever values the upload gave them.
                                if (!string.IsNullOrEmpty(dr[column.ColumnName].ToString()))
                                {
                                    objMetaInfoValue = dr[column.ColumnName];
                                    SPField objSPField = spListItemFile.Fields.GetField(column.ColumnName);
                                    Logger.Debug("FieldType : " + objSPField.ToString());
                                    // GetField throws for a column name the target library does
                                    // not have; the per-file catch logs it and the rest of this
                                    // file's metadata is not applied.
                                    if (objSPField is SPFieldUser)
                                    {
                                        Logger.Debug("Field type is user field type.");
                                        strFormattedSPUser = SPCommonFunctions.GetFormattedSPUser(objMetaInfoValue.ToString(), mstrSiteUrl);
                                        // A formatted value starting with "-1" is not written, so
                                        // the field keeps its uploaded value.
                                        if (!strFormattedSPUser.StartsWith("-1"))
                                        {
                                            Logger.Debug("user" + strFormattedSPUser + "exists on site.");
                                            spListItemFile[column.ColumnName] = strFormattedSPUser;
                                        }
                                    }
                                    else if (objMetaInfoValue is string)
                                    {
                                        Logger.Debug("Spfield is string.");
                                        strFormattedSPUser = objMetaInfoValue.ToString();
                                        strFormattedSPUser = strFormattedSPUser.Replace("#_SiteURL_#", mstrSiteUrl);
                                        spListItemFile[column.ColumnName] = strFormattedSPUser;
                                    }
                                    else
                                    {
                                        spListItemFile[column.ColumnName] = objMetaInfoValue;
                                    }

                                }
                            }
                        }
                        // Update saves the metadata while the file is checked out; the check-in
                        // below then commits it.
                        spListItemFile.Update();
                        int intMilliSeconds = 1000;
                        // A fixed one-second pause separates the update from the checked-out test
                        // and the check-in, adding a second per restored file.
                        System.Threading.Thread.Sleep(intMilliSeconds);
                        if (SPCommonFunctions.IsFileCheckedOut(spFile))
                        {
                            // OverwriteCheckIn checks in without adding a new version on top of
                            // the uploaded one.
                            spFile.CheckIn(string.Empty, SPCheckinType.OverwriteCheckIn);
                        }
                        Logger.Debug("File checked in successfully.");
                        // The editor name is resolved again here. Editor is then set on a freshly
                        // fetched item, so the change applies to the item as it stands after
                        // check-in.
                        if (SPCommonFunctions.GetSPUserFromName(pobjSPWeb, strDocModifiedBy) != null)
                        {
                            strFileUrl = CommonFunctions.CombineUrl(strTempSiteUrl, spFile.Url);
                            // The item is fetched by absolute URL built from the file's
                            // web-relative Url after check-in.
                            spListItemFile = SPCommonFunctions.GetSPListItem(mstrSiteUrl, strFileUrl);
                            spListItemFile["Editor"] = SPCommonFunctions.GetFormattedSPUser(strDocModifiedBy, pobjSPWeb);
                            // UpdateOverwriteVersion saves Editor without creating another
                            // version.
                            spListItemFile.UpdateOverwriteVersion();
                            Logger.Debug("Modified By updated.");
                        }
                        if (spListItemFile != null)
                        {
                            spListItemFile = null;
                        }
                        if (spFile != null)
                        {
                            spFile = null;
                        }
                        if (objFolderURLPicked != null)
                        {
                            objFolderURLPicked = null;
                        }
                        // The entry stream is closed only on this success path; an exception or a
                        // skip leaves it open.
                        tempStream.Flush();
                        tempStream.Close();
                        tempStream.Dispose();
                    }
                    Logger.Debug(" file:" + strFileUrl + " restored successfully");
                }
                catch (Exception ex)
                {
                    // A failure affects only this file; the loop goes on with the next row.
                    Logger.Error("Error occured: ", ex);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => (Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringFile), puintLcid), strFileUrl, ex.Message));
                }
            }
        }


        /// <summary>
        /// Update stream.
        /// </summary>
        /// <param name="pstreamFile">input stream</param>
        /// <param name="strSiteURL"></param>
        /// <returns>updated dataset</returns>
        private DataSet UpdateStream(Stream pstreamFile, string strSiteURL)
        {
            DataSet objDataSetMapping = new DataSet();
            // The stream is the raw zip entry, and the XML must yield at least one table with
            // FilePath and LinkFileName columns.
            objDataSetMapping.ReadXml(pstreamFile);
            DataTable objTempMappingTable = objDataSetMapping.Tables[0];
            string strTemp = string.Empty;
            foreach (DataRow objDataRowMapping in objTempMappingTable.Rows)
            {
                strTemp = objDataRowMapping["FilePath"].ToString();
                // This reverses UpdateXMLFile, putting the configured SiteURL, not the target
                // web's URL, in place of each token.
                strTemp = strTemp.Replace("#_SiteURL_#", strSiteURL);
                objDataRowMapping["FilePath"] = strTemp;
                strTemp = objDataRowMapping["LinkFileName"].ToString();
                strTemp = strTemp.Replace("#_SiteURL_#", strSiteURL);
                objDataRowMapping["LinkFileName"] = strTemp;
            }
            objTempMappingTable.AcceptChanges();
            objDataSetMapping.AcceptChanges();
            // The caller serializes the returned DataSet into the upload buffer; no file is
            // written here.
            return objDataSetMapping;
        }


        /// <summary>
        /// Ensures the required folders are created.
        /// </summary>
        /// <param name="pstrParentFolderPath"></param>
        /// <param name="pintDepth"></param>
        /// <param name="objSPWeb"></param>
        /// <param name="pobjSPUser"></param>
        private void EnsureFolder(string pstrParentFolderPath, int pintDepth, SPWeb objSPWeb, SPUser pobjSPUser)
        {
            Logger.Debug("Entering...");
            // GetFolder returns an object even for a path that does not exist; Exists is checked
            // only while depth remains.
            SPFolder objFolderURLPicked = objSPWeb.GetFolder(pstrParentFolderPath);
            // At a depth below 1 nothing is checked or created, so one call creates at most six
            // missing levels, one per depth from 6 down to 1.
            if (pintDepth < 1)
            {
            }
            else
            {
                // The recursion stops at the first folder that exists, and folders are then
                // created from there down, parent before child.
                if (objFolderURLPicked.Exists)
                {
                    return;
                }
                else
                {
                    Logger.Debug("Folder path " + pstrParentFolderPath + ".does not exist.");
                    // Example: for "W/Lib/A/B" with only "W/Lib" present, the call at depth 6
                    // recurses to "W/Lib/A" at depth 5 and then to "W/Lib" at depth 4, which
                    // exists. "A" is created under "W/Lib" and then "B" under "W/Lib/A".
                    string strFolderName = Path.GetFileName(pstrParentFolderPath);
                    // A path with no "/" makes LastIndexOf return -1, and Remove then throws.
                    string strParentFolderPath = pstrParentFolderPath.Remove(pstrParentFolderPath.LastIndexOf("/"));
                    EnsureFolder(strParentFolderPath, pintDepth - 1, objSPWeb, pobjSPUser);
                    SPFolder objParentFolder = objSPWeb.GetFolder(strParentFolderPath);
                    // The parent is fetched again after the recursive call, so SubFolders.Add
                    // works on the folder that call just ensured.
                    objFolderURLPicked = objParentFolder.SubFolders.Add(strFolderName);
                    Logger.Debug("Exiting...");
                }
            }
        }

    }
}
