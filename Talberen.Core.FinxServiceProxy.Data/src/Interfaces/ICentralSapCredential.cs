/*
 * Holds one credential with both a raw ConnectionString and a structured ConnectionDetail;
 * SapServerConfiguration is typed as the concrete class, not ICentralServerConfiguration.
 */
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralSapCredential
    {
        string SapCredentialID { get; set; }
        string ConnectionString { get; set; }
        string UserLoginName { get; set; }
        SapServerConfiguration SapServerConfiguration { get; set; }
        string UserCredsId { get; set; }
        string ConnectionName { get; set; }
        ConnectionDetail ConnectionDetail { get; set; }
        SapCredsType ConnectionType { get; set; }
    }
}
