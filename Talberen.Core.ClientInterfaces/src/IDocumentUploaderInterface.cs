/*
 * Declares document upload by file bytes or by URL over an untyped connection, and execution of
 * XML elements into a result document. Also declares a WCF service contract that opens and closes
 * a GUI channel, runs string data keyed by an app GUID, pings and lists GUI sessions.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Linq;

namespace Talberen.Core.ClientInterfaces
{
    public interface IDocumentUpload
    {
        string UploadDocument(string objectName, string objectKey, string methodName, string fileName, bool useBDSModeForDocumentUpload, object objConnection, string tcode, int docAttachLimit, bool docUploadLimitDefinedInOptions, byte[] arraystreamdatasource);

        /// <summary>
        /// headersInfo is optional and defaults to null.
        /// </summary>
        XDocument Execute(IEnumerable<XElement> runnableXelements, XDocument sapResultDoc, XElement headersInfo = null);

        string UploadDocument_Url(string objectName, string objectKey, string url, string urlDescription, object objConnection);

    }

    [ServiceContract]
    [ServiceKnownType(typeof(string))]
    public interface IGuiScript64bitService
    {
        [OperationContract]
        string Run(string objRunData, string strAppGuid);

        [OperationContract]
        void OpenGuiChannel(string config, bool isRecording);

        [OperationContract]
        int CloseGuiChanel();

        [OperationContract]
        void Ping();

        [OperationContract]
        string GetGuiSessions();
    }
}
