using System;
using System.Collections;
using MelriTro.Workflow.Interfaces;

namespace MelriTro.Workflow.Common
{
    /// <summary>
    /// Simple implementation of the hash to maintain the state of source and assignment arguments.
    /// </summary>    
    public class KeyValuePairCollectionHashtableImpl : IKeyValuePairCollection
    {
        /// <summary>
        /// Each key maps to an ArrayList of strings, so one key can carry several values.
        /// </summary>
        private Hashtable hashtable;
        public KeyValuePairCollectionHashtableImpl(Hashtable h)
        {
            hashtable = new Hashtable();
            // Every key must be a string, or the foreach cast throws InvalidCastException.
            foreach (string key in h.Keys)
            {
                // A null source value is stored as an empty string, so GetValue returns "" rather
                // than null for that key.
                string theValue = h[key] != null ? h[key].ToString() : "";
                SetValue(key, theValue);
            }
        }

        public KeyValuePairCollectionHashtableImpl(IKeyValuePairCollection theCopy)
        {
            hashtable = new Hashtable();
            string[] keys = ((IKeyValuePairCollection)theCopy).GetKeys();
            foreach (string key in keys)
            {
                string[] multiValues = ((IKeyValuePairCollection)theCopy).GetValues(key);
                // A null or empty value array falls back to the single GetValue result, which may
                // itself be null and is stored as a null entry.
                if (multiValues != null && multiValues.Length > 0)
                {
                    for (int i = 0; i < multiValues.Length; i++)
                    {
                        SetValue(key, multiValues[i]);
                    }
                }
                else
                {
                    SetValue(key, ((IKeyValuePairCollection)theCopy).GetValue(key));
                }
            }
        }

        /// <summary>
        /// Returns the live internal table, so changes made through it also change this collection.
        /// </summary>
        public Hashtable GetHashtable()
        {
            return hashtable;
        }
        /// <summary>
        /// Sets the key and the value
        /// </summary>
        /// <param name="theKey"></param>
        /// <param name="theValue"></param>
        public void SetValue(String theKey, String theValue)
        {
            // A non-ArrayList value placed through GetHashtable would throw InvalidCastException
            // here.
            ArrayList values = (ArrayList)hashtable[theKey];
            if (values == null)
            {
                values = new ArrayList();
                hashtable[theKey] = values;
            }
            values.Add(theValue);
        }

        /// <summary>
        /// Replaces the values of the key with the given value
        /// </summary>
        /// <param name="theKey"></param>
        /// <param name="theValue"></param>
        public void ReplaceValue(String theKey, String theValue)
        {
            // Removing first discards every earlier value, so afterwards the key holds exactly one
            // value.
            hashtable.Remove(theKey);
            SetValue(theKey, theValue);
        }

        /// <summary>
        /// Gets the values associated with the key.
        /// </summary>
        /// <param name="theKey"></param>
        /// <returns></returns>
        public String[] GetValues(String theKey)
        {
            String[] values = null;
            if (hashtable[theKey] != null)
            {
                // ToArray(typeof(String)) throws if any stored element is not a string.
                values = (String[])((ArrayList)hashtable[theKey]).ToArray(typeof(String));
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
            if (hashtable[theKey] != null)
            {
                ArrayList objArray = (ArrayList)hashtable[theKey];
                // Indexing [0] throws ArgumentOutOfRangeException if the list is empty, which
                // happens only when the table was altered through GetHashtable.
                value = (String)objArray[0];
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
            return GetValue(theKey);
        }

        /// <summary>
        /// Gets the keys in the collection.
        /// </summary>
        /// <returns></returns>
        public String[] GetKeys()
        {
            string[] result = new String[hashtable.Keys.Count];
            int i = 0;
            foreach (object obj in hashtable.Keys)
            {
                // Keys come back in Hashtable order, which is not insertion order.
                result[i++] = obj.ToString();
            }
            return result;
        }
    }
}
