namespace Talberen.Core.FinxServiceProxy.Data.CommonData
{
    /// <summary>
    /// This class is used to provide global common client side features.
    /// </summary>
    /// <remarks>This class is specifically used to provide client side Run Options.</remarks>
    public class CentrallyManagedClientEndFeatures
    {
        /// <summary>
        /// Property used to confirm whether Backup SAP data is allowed or not.
        /// </summary>
        /// <remarks>true: if allowed, false: if not allowed.</remarks>
        public bool BackupSapDataAllowed { get; set; }

        /// <summary>
        /// Property used to confirm whether it is controlled by central configuration or not.
        /// </summary>
        /// <remarks>true: if controlled by central configuration, false: if not controlled by central configuration.</remarks>
        public bool CentralControllingBackupSapData { get; set; }

        /// <summary>
        /// Property used to confirm whether Run not posted is allowed or not.
        /// </summary>
        /// <remarks>true: if allowed, false: if not allowed.</remarks>
        public bool RunNotPostedAllowed { get; set; }

        /// <summary>
        /// Property used to confirm whether it is controlled by central configuration or not.
        /// </summary>
        /// <remarks>true: if controlled by central configuration, false: if not controlled by central configuration.</remarks>
        public bool CentralControllingRunNotPosted { get; set; }

        /// <summary>
        /// Property used to confirm whether Prod Server Warning is allowed or not.
        /// </summary>
        /// <remarks>true: if allowed, false: if not allowed.</remarks>
        public bool ProdServerWarningAllowed { get; set; }

        /// <summary>
        /// Property used to confirm whether it is controlled by central configuration or not.
        /// </summary>
        /// <remarks>true: if controlled by central configuration, false: if not controlled by central configuration.</remarks>
        public bool CentralControllingProdServerWarning { get; set; }
    } 
}
