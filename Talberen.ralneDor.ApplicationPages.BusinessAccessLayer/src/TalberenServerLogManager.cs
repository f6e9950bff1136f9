/*
 * Copies log records from a server's MetaService into local storage through TalberenServerLog, and
 * returns stored logs by product type. Synchronize reads the fetch size from app settings, gets
 * the server URL and runs SyncLogs twice: DataMaint with QueryServer, then Developer with
 * QueryDesigner. SyncLogs first clears any session a cleanup check returns, then fetches pages
 * under a new session GUID until a page inserts fewer records than the fetch size. It then deletes
 * that session on the server and locally. An exception from either pair ends Synchronize, so a
 * failure in the first pair also skips the second.
 */
using System;

using System.ServiceModel;

using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.Server.ClientTools.WcfProxies.MetaServiceReference;
using Talberen.Server.ClientTools.WcfProxies;

using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;
using System.Data;


namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class TalberenServerLogManager
    {
        public void Synchronize()
        {
            try
            {
                Logger.Debug("TalberenServerLogManager Synchronize");
                // A missing TalberenServerLogFetchCount key throws here and is caught below, so
                // nothing is synchronized.
                int intLogFetchCount = Convert.ToInt32(ConfigurationSettings.AppSettings["TalberenServerLogFetchCount"].ToString());
                string strTalberenServerURL = string.Empty;

                TalberenServerLog objTalberenServerLog = new TalberenServerLog();

                strTalberenServerURL = objTalberenServerLog.GetTalberenServerURLforLogTimerService();
                
                // An empty URL skips both synchronizations.
                if (strTalberenServerURL != string.Empty)
                {
                    ProductEnum SMPROIDataProductEnum = ProductEnum.DataMaint;
                    SyncLogs(SMPROIDataProductEnum, EnuProductType.QueryServer, strTalberenServerURL, intLogFetchCount);

                    ProductEnum DeveloperProductEnum = ProductEnum.Developer;
                    SyncLogs(DeveloperProductEnum, EnuProductType.QueryDesigner, strTalberenServerURL, intLogFetchCount);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TalberenServerLogManager Synchronize" + ex);
            }    
        }

        
        /// <summary>
        /// Gets the server form log for the given product type
        /// </summary>
        public DataTable GetLogByProductType(int pintProductType)
        {
            TalberenServerLog objDB = new TalberenServerLog();
            DataTable dtrReturnTable = null;
            
            dtrReturnTable = objDB.GetTalberenServerFormLog(pintProductType);

            return dtrReturnTable;
        }

        /// <summary>
        /// The same TalberenServerLog and MetaService instances are used for the cleanup, the fetch
        /// loop and the final deletion.
        /// </summary>
        private void SyncLogs(ProductEnum penuServerProduct, EnuProductType penuProductType,string pstrServerURL,int pintFetchSize)
        {
            TalberenServerLog objDB = new TalberenServerLog();

            // Call sharepoint clean up funcation.
            string strReportSessionID = objDB.VerifySessionIDCleanUp(penuProductType);
             

            // Setup configuration
            ServiceConfiguration oServiceConfiguration = new ServiceConfiguration(pstrServerURL);
           
            MetaService oMetaService = new MetaService(oServiceConfiguration);
            
            if (!String.IsNullOrEmpty(strReportSessionID))
            {
                // The earlier session is looked up for the product being synchronized.
                string  strPreReportSessionID = objDB.VerifySessionIDCleanUp(penuProductType);
                
                if (strPreReportSessionID != string.Empty)
                {
                    // A value that is not in GUID format throws a FormatException here, which ends
                    // the whole Synchronize call.
                    Guid preSessionID = new Guid(strPreReportSessionID);
                    // Delete previous report session id
                    oMetaService.DeleteRoiData(penuServerProduct, preSessionID);
                    // Delete Form log from SharepOint.
                    objDB.CleanSessionID(strPreReportSessionID, penuProductType);
                }  

            }
            

            // Create report session id & retrive log.
            bool blnIsCompleted = false;
            string strLogData = string.Empty;
            Guid sessionID = Guid.NewGuid();
            int intFetchedCount = -1;

            // The same sessionID is passed on every call. The loop ends only when InsertLog
            // reports fewer records than pintFetchSize; with a fetch size of 500 and inserts of
            // 500, 500 and 120, it makes three calls.
            while (!blnIsCompleted)
            {
                strLogData = oMetaService.GetROIData(pintFetchSize,
                                                        penuServerProduct,
                                                        sessionID);
                if (!String.IsNullOrEmpty(strLogData))
                {
                    // Only the exact lowercase, double-quoted declaration is rewritten before the
                    // data is stored; other spellings pass through unchanged.
                    if (strLogData.Contains(@"encoding=""utf-8"""))
                    {
                        strLogData = strLogData.Replace(@"encoding=""utf-8""", @"encoding=""ISO-8859-1""");
                    }
                }

                // Empty or null data is still passed to InsertLog, and its returned count decides
                // whether the loop ends.
                intFetchedCount = objDB.InsertLog(strLogData, penuProductType);

                if (intFetchedCount < pintFetchSize)
                {
                    blnIsCompleted = true;
                }
            }

            // Call Delete report session id at last
            oMetaService.DeleteRoiData(penuServerProduct, sessionID);
            // Delete Form log from SharepOint.
            objDB.CleanSessionID(sessionID.ToString(), penuProductType);

        }
    }
}
