/*
 * Plain holder pairing a server type's description with its master ID, both as settable
 * auto-properties.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public class CentralServerType
    {
        #region "Public Properties"
        public string Description
        {
            get;
            set;
        }

        public int ServerTypeMasterId
        {
            get;
            set;
        }
        #endregion
    }
}
