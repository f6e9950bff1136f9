using System;
using System.Collections;
using MelriTro.SharedInfra;

namespace MelriTro.Workflow
{

    /**
     * The WFParms parses and stores a string of key-value pairs in a buffer
     */

    public class WFParms
    {
        //-------------------------------------------------------------------
        // Data fields
        //-------------------------------------------------------------------
        private Hashtable _parms;


        /**
         * constructor
         */
        public WFParms()
        {
            _parms = new Hashtable();
        }


        /**
         * Parse a string into attribute value pairs
         * This string is split at the semicolon (;) into pairs, and each pair is split
         * at the equals sign (=) into the attribute name and the attribute value
         * @param parms the attribute-value pairs
         * @throws FinxException an Exception if the parm doesn't adhere to format
         */
        public void parse(string parms, bool valRequired)
        {
            // A null or empty string leaves the stored parameters unchanged.
            if (parms == null || parms.Length == 0)
                return;
            // Example: "a=1; b = x%20y ;;c" gives a="1", b="x y", and c either null or an
            // exception, depending on valRequired.
            string[] param = parms.Split(';');

            for (int i = 0; i < param.Length; i++)
            {
                string p = param[i];
                p = p.Trim();

                if (p == null || p.Length == 0)
                    continue; // nothing in parm

                string[] keyVal = p.Split('=');

                // Only a single "=" counts as a pair; "a=b=c" splits into three parts and is
                // treated like a missing value. Only values are unescaped; keys are not.
                if (keyVal.Length == 2)
                    _parms.Add(keyVal[0].Trim(), Uri.UnescapeDataString(keyVal[1].Trim()));
                else
                {
                    if (valRequired)
                    {
                        throw new FinxException("WFParms.MissingParameter", "WFParms.MissingParameter");
                    }
                    else
                    {
                        _parms.Add(keyVal[0].Trim(), null);
                    }
                }
            }
        }


        /**
         * Get the value for a parameter
         * @param key the parameter key
         * @return the value for the key
         */
        public string getParm(string key)
        {
            // Returns null for an unknown key and for a key parsed without a value.
            return _parms[key] as string;
        }


        /**
         * Get an array of keys in the parm
         * @return an array of keys in the parm
         */
        public String[] getKeys()
        {
            // The order of the returned keys follows the Hashtable and is not the parse order.
            string[] keys = new string[_parms.Count];

            int i = 0;
            foreach (string key in _parms.Keys)
            {
                keys[i++] = key;
            }

            return keys;
        }
    }

}
