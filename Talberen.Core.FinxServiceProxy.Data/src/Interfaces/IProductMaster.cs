/*
 * Describes a product master entry as an integer id and a name.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface IProductMaster
    {
        string Name { get; set; }

        int ProductMasterId { get; set; }

    }
}
