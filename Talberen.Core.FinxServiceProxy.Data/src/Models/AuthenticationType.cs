/*
 * Authentication modes numbered 0 to 3 by order; OnPremise is the default.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum AuthenticationType
    {
        OnPremise,
        AppModel,
        O365,
        Finx
    }
}
