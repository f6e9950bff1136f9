using System.Data;
using System.ServiceModel;


namespace Talberen.Core.ClientInterfaces
{
    /// <summary>
    /// Separate WCF contract for recording. It repeats OpenGuiChannel, CloseGuiChanel and Ping with
    /// the same names as IGuiScript64bitService.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(string))]
    public interface ISapTransactionGuiScriptingRecording
    {
        /// <summary>
        /// Record: Recording SAP transaction GUI actions
        /// </summary>
        /// <returns>returns dataset containing recorded datatable and screendetails</returns>
        [OperationContract]
        DataSet Record();

        /// <summary>
        /// Register client call backs with the web service
        /// </summary>
        [OperationContract]
        void OpenGuiChannel(string config, bool isRecording);

        /// <summary>
        /// shutdown web service active sap objects and stop service
        /// </summary>
        [OperationContract]
        int CloseGuiChanel();

        /// <summary>
        /// The Ping and CloseGuiChanel names must match on client and service, as with the other
        /// GUI contract.
        /// </summary>
        [OperationContract]
        void Ping();
    }
}
