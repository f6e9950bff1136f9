namespace MelriTro.WF
{
    /// <summary>
    /// Basic services interface.
    /// </summary>
    public interface IFormFieldSource
    {
        #region operations

        /// <summary>
        /// Fields requested by definition name.
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.List<string> GetFields(string theFormDefinitionName);

        /// <summary>
        /// Info path descriptors requested by definition name.
        /// </summary>
        /// <param name="theFormDefinitionName"></param>
        /// <returns></returns>
        System.Collections.Hashtable GetInfoPathDescriptors(string theFormDefinitionName);

        /// <summary>
        /// Windows business data service descriptors requested.
        /// </summary>
        /// <returns></returns>
        SVRemotable.TalberenWebServiceDataCollection GetWebServiceDescriptors();

        /// <summary>
        /// Request crdentials.
        /// </summary>
        /// <returns></returns>
        System.Net.ICredentials GetCredentials();

        #endregion


    }
}
