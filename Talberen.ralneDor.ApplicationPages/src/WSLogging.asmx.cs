using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.Services;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSLogging : System.Web.Services.WebService
    {

        /// <summary>
        /// To Write query log using SQLSHUTTLE log web services
        /// </summary>        
        /// <returns></returns>
        [WebMethod]
        public bool WriteLogList(DataSet pdsetLog)
        {
            ArrayList alstResult = null;                        
            alstResult = ShuttleServices.WriteLog(pdsetLog.Tables[0]);
            return Convert.ToBoolean(alstResult[0]);
        }

        /// <summary>
        /// To Write query log using SQLSHUTTLE log web services
        /// </summary>        
        /// <returns></returns>
        [WebMethod]
        public ArrayList WriteLogList_101(DataSet pdsetLog, string pstrSiteURl, int pintProductId, string pstrUserName)
        {
            ArrayList alstResult = null;
            try
            {
                string strLogedInUserName = pdsetLog.Tables[0].Rows[0]["ShuttleUserName"].ToString();
                strLogedInUserName = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetUserAccountName(strLogedInUserName, pstrSiteURl);
                pdsetLog.Tables[0].Rows[0]["ShuttleUserName"] = strLogedInUserName;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
            }
            alstResult = ShuttleServices.UploadLog(pdsetLog, pintProductId, pstrSiteURl, pstrUserName);
            return alstResult;
        }

        /// <summary>
        /// To Read query log using SQLSHUTTLE log web services
        /// </summary>
        /// <param name="pintPID">Log product id</param>
        /// <returns></returns>
        [WebMethod]
        public DataSet ReadLogList(string pstrSiteUrl, string pstrUserName, int pintPID)
        {
            pstrUserName = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            return ShuttleServices.ReadLog(pstrSiteUrl, pstrUserName, pintPID);
        }

        /// <summary>
        /// To Write query log using SQLSHUTTLE log web services
        /// </summary>
        /// <param name="pstrLog">pstrLog</param>
        /// <param name="pstrUnattendedLog">pstrUnattendedLog</param>
        /// <returns></returns>
        [WebMethod]
        public bool WriteLogList_Qs(string pstrLog,string pstrUnattendedLog)
        {            
            bool blnStatus=false;
            try
            {                
                ShuttleServices objSS = new ShuttleServices();
                blnStatus = objSS.WriteLog(pstrLog, pstrUnattendedLog);
            }
            catch
            {

            }

            return blnStatus;
        }

        /// <summary>
        /// To Read query log using SQLSHUTTLE log web services
        /// </summary>
        /// <param name="pstrSiteUrl">pstrSiteUrl</param>
        /// <param name="pstrUserName">pstrUserName</param>
        /// <returns></returns>
        [WebMethod]
        public DataSet ReadLogList_Qs(string pstrSiteUrl, string pstrUserName)
        {
            pstrUserName = Talberen.ralneDor.ApplicationPages.Common.SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteUrl);
            DataSet ds;            
            ShuttleServices objSS = new ShuttleServices();
            ds = objSS.ReadLog(pstrSiteUrl,pstrUserName);            
            return ds;
        }
    }

}
