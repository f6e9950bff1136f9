/*
 * CRM is 0 and ERP is 1, by declaration order.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum SAPSystemType
    {
        CRM,
        ERP
    }
}
