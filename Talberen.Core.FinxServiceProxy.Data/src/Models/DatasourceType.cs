/*
 * Data source kinds numbered 0 to 5 by declaration order.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum DatasourceType
    {
        Excel,
        Access,
        WebForm,
        Text,
        SQL,
        SharePointList
    }
}
