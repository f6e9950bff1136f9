using System;
using System.Runtime.Serialization;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{
    /// <summary>
    /// Represents the data configurations assigned when wsdl and grs files have been uploaded
    /// </summary>
    /// 
    [DataContract]
    public class WebServiceDataParameters
    {
        /// <summary>
        /// Name of the web service. It serializes under the member name, so renaming the property
        /// changes the contract.
        /// </summary>
        [DataMember]
        public string wsName { set; get; }

        /// <summary>
        /// Property to get\set web service script name.
        /// </summary>
        /// 
        [DataMember]
        public string scriptName { set; get; }

        /// <summary>
        /// Property to get\set web service script description.
        /// </summary>
        /// 
        [DataMember]
        public string description { set; get; }

        /// <summary>
        /// Property to get\set business group to which the web service script belongs.
        /// </summary>
        /// 
        [DataMember]
        public string groupName { set; get; }

        /// <summary>
        /// Property to get\set web service operation name.
        /// </summary>
        /// 
        [DataMember]
        public string operationName { set; get; }

        /// <summary>
        /// Property to get\set Username to access web service.
        /// </summary>
        /// 
        [DataMember]
        public string username { set; get; }

        /// <summary>
        /// Property to get\set password to access web service.
        /// </summary>
        /// 
        [DataMember]
        public string password { set; get; }

        /// <summary>
        /// Property to get\set domain to access web service.
        /// </summary>
        /// 
        [DataMember]
        public string domain { set; get; }

        /// <summary>
        /// Property to get\set true if its a windows authenticated web service; otherwise false.
        /// </summary>
        /// 
        [DataMember]
        public bool isWindowsAuthentication { set; get; }

        /// <summary>
        /// Property to get\set true if its a sap related request; otherwise false.
        /// </summary>
        /// 
        [DataMember]
        public bool isUseSAPCredentials { set; get; }

        /// <summary>
        /// Property to get\set SAP Connection Type.
        /// </summary>
        /// 
        [DataMember]
        public LogonType SAPLogonType { set; get; }

        /// <summary>
        /// Property to get\set true to generate repeating group; otherwise false.
        /// </summary>
        /// 
        [DataMember]
        public bool generateRepeatingGroup { set; get; }

        /// <summary>
        /// Property to get\set true if it is a Bulk upload script.
        /// </summary>
        /// 
        [DataMember]
        public bool IsBulkUpload { set; get; }
    }
}
