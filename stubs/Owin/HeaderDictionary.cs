// Stand-in for Owin / Microsoft.Owin (Katana): not that product; only the members this code base calls.
using System.Collections.Generic;

namespace Microsoft.Owin
{
    /// <summary>Headers by name, as one string per header.</summary>
    public interface IHeaderDictionary
    {
        string this[string key] { get; set; }
    }

    /// <summary>A header view over the environment's IDictionary&lt;string, string[]&gt; (case-insensitive when the stand-in made it).</summary>
    public class HeaderDictionary : IHeaderDictionary
    {
        private readonly IDictionary<string, string[]> store;

        public HeaderDictionary(IDictionary<string, string[]> store)
        {
            this.store = store;
        }

        /// <summary>The header's values joined with ","; null when the header is absent. Setting null removes it.</summary>
        public string this[string key]
        {
            get { string[] values; return store.TryGetValue(key, out values) && values != null ? string.Join(",", values) : null; }
            set { if (value == null) store.Remove(key); else store[key] = new[] { value }; }
        }
    }
}
