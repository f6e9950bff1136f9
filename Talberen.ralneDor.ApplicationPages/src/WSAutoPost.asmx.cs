/*
 * Exposes a SOAP web method that takes the result of an automatic posting as an AutoPostReturn and
 * passes each of its fields to ServerRunnerCallBack.AutoPostCallBack.
 */
using System;
using System.Data;
using System.Web.Services;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Receives the results of automatic postings
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WSAutoPost : System.Web.Services.WebService
    {
        [WebMethod]
        public void AutoPostCallback(AutoPostReturn objAutoPostReturn)
        {
            ServerRunnerCallBack spc = new ServerRunnerCallBack();
            // Passes the fields in the order Guid, success flag, ROI details, error message, data
            // source; a null request object throws here.
            spc.AutoPostCallBack(objAutoPostReturn.Guid, objAutoPostReturn.AutoPostSuccess, objAutoPostReturn.RoiDetails, objAutoPostReturn.ErrorMessage, objAutoPostReturn.DataSource);
            spc = null;
        }
    }

    //class contains Web method parameters
    public class AutoPostReturn
    {
        public string Guid { get; set; }
        /// <summary>
        /// As a web method parameter, this byte array travels base64-encoded in the SOAP message.
        /// </summary>
        public byte[] DataSource { get; set; }
        public DataTable RoiDetails { get; set; }
        public bool AutoPostSuccess { get; set; }
        public string ErrorMessage { get; set; }

    }
}
