/*
 * Pairs a product master id, default 0, with a name that defaults to an empty string; the setters
 * perform no checks.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class ProductMaster : Interfaces.IProductMaster
    {
        private int _prodMasterId;
        private string _name = string.Empty;

        public string Name { get { return _name; } set { _name = value; } }
        public int ProductMasterId { get { return _prodMasterId; } set { _prodMasterId = value; } }
    }
} //end of namespace
