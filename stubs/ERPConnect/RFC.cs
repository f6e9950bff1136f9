// Stand-in for ERPConnect (SAP RFC library): not that product; only the members this code base calls.
using System.Collections.Generic;

namespace ERPConnect.RFC
{
    public class RFCParameter
    {
        public object ParamValue { get; set; }
    }

    public class RFCParameterCollection
    {
        private readonly Dictionary<string, RFCParameter> items = new Dictionary<string, RFCParameter>();

        public RFCParameter this[string name]
        {
            get
            {
                if (!items.TryGetValue(name, out var p)) items[name] = p = new RFCParameter();
                return p;
            }
        }
    }
}
