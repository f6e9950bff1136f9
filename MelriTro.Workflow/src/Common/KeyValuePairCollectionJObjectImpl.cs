using Newtonsoft.Json.Linq;
using MelriTro.Workflow.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MelriTro.Workflow.Common
{
    /// <summary>
    /// Simple implementation of the hash to maintain the state of source and assignment arguments.
    /// </summary>    
    public class KeyValuePairCollectionJObjectImpl : IKeyValuePairCollection
    {
        #region PRIVATE Members
        /// <summary>
        /// The current collection
        /// </summary>
        private Dictionary<string, List<String>> currentCollection;
        #endregion
        

        #region Constructor
        /// <summary>
        /// Constructor; takes as input JObject 
        /// </summary>        
        public KeyValuePairCollectionJObjectImpl(JObject keValueJObject)
        {
            this.currentCollection = new Dictionary<string, List<string>>();

            // Names are copied to a list first, so the object is only read and never enumerated
            // while being indexed.
            IList<string> keys = keValueJObject.Properties().Select(p => p.Name).ToList();
            foreach (var key in keys)
            {
                JToken valueJToken = keValueJObject[key];
                // An array value keeps every element as a separate value; any other token becomes
                // a one-element list.
                if (valueJToken is JArray)
                {                    
                    // Values<string>() converts each element to string; an empty array gives a key
                    // with no values.
                    this.currentCollection.Add(key, valueJToken.Values<string>().ToList());
                }
                else
                {
                    // A JSON null becomes a single null entry, so GetValue returns null while
                    // GetValues returns a one-element array.
                    this.currentCollection.Add(key, new List<string> { valueJToken.Value<string>() });
                }
            }
        }
        #endregion

        #region IKeyValuePairCollection Members
        /// <summary>
        /// Sets the key and the value
        /// </summary>
        /// <param name="theKey"></param>
        /// <param name="theValue"></param>
        public void SetValue(String theKey, String theValue)
        {
            // Repeated calls with the same key append rather than replace, so a key can hold
            // duplicates in insertion order.
            if (!this.currentCollection.ContainsKey(theKey))
            {
                this.currentCollection.Add(theKey, new List<string>());
            }
            List<String> values = this.currentCollection[theKey];
            values.Add(theValue);
        }

        /// <summary>
        /// Gets the values associated with the key.
        /// </summary>
        /// <param name="theKey"></param>
        /// <returns></returns>
        public String[] GetValues(String theKey)
        {
            // An unknown key yields null, not an empty array, so callers must check for null.
            String[] values = null;
            if (this.currentCollection.ContainsKey(theKey))
            {
                values = this.currentCollection[theKey].ToArray();
            }
            return values;
        }

        /// <summary>
        /// Gets the first value of multiples
        /// </summary>
        /// <param name="theKey"></param>
        /// <returns></returns>
        public String GetValue(String theKey)
        {
            String value = null;
            if (this.currentCollection.ContainsKey(theKey))
            {
                var values = this.currentCollection[theKey];
                // FirstOrDefault returns null both for an unknown key and for a key with an empty
                // list.
                value = values.ToArray().FirstOrDefault();
            }
            return value;
        }

        /// <summary>
        /// Gets the first value of multiples
        /// </summary>
        /// <param name="theKey"></param>
        /// <returns></returns>
        public String GetFormattedValue(String theKey)
        {
            // No formatting is applied; this is identical to GetValue.
            return this.GetValue(theKey);
        }

        /// <summary>
        /// Gets the keys in the collection.
        /// </summary>
        /// <returns></returns>
        public String[] GetKeys()
        {
            return this.currentCollection.Keys.ToArray();
        }
        #endregion
    }
}
