/*
 * Declares a WCF service contract for a remote connection service. Callers use it to check
 * connectivity and online state, validate activation codes, fetch license and offline activation
 * files as strings, and look up customer identity by an identity provider name. Three operations
 * declare InvalidParameterFault as a typed SOAP fault.
 */
using System.Collections;
using System.ServiceModel;

namespace MelriTro.UG.ConnectServiceChannel
{
    [ServiceContract(Namespace = "http://connect.talberen.com/")]
    public interface IConnectionService
    {


        [OperationContract]
        bool CheckConnectivity(string key, string value);
        [OperationContract]
        [FaultContract(typeof(InvalidParameterFault))]
        bool CheckIfOnline(string currentState);
        [OperationContract]
        [FaultContract(typeof(InvalidParameterFault))]
        string GetLicenseFile(string activationCode, string machineSignature, string connectFarmId, long licenseOwnerUserProfileId, string loggedInUserName, string osCulture, string connectVersion, string macAddress, string machineNameOsVersion);
        [OperationContract]
        bool IsActivationCodeValid(string activationCode, string connectFarmId, string machineSignature, out string message);
        [OperationContract]
        bool IsActivationCodeValidV2(string activationCode, string connectFarmId, string machineSignature, out string message);
        [OperationContract]
        Hashtable CustomerIdentityByIdpName(string IdpName);
        /// <summary>
        /// The file content comes back as the return value, and its name comes back through the out
        /// parameter.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidParameterFault))]
        string GetOfflineActivationFile(string offlineActivationCode, string currentState, out string fileName);
    }

    
}
