/*
 * Product kinds 0 to 2; TRANSACTION is the default value.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum ProductType
    {
        TRANSACTION = 0,
        QUERY = 1,
        REFERENCEDATA = 2
    }
}
