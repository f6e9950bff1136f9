/*
 * Holds and parses comma-separated name=value plugin parameters. Every parser first splits the
 * text with SplitQuoted, which honours double-quoted tokens, then divides each token at its first
 * '='. parse builds up the shared _parms table, which getParm, getKeys and Remove then read or
 * edit. makeParmArray and ParseArguments return new collections and leave _parms untouched. Error
 * messages are format strings taken from the resource manager.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace MelriTro.Plugins.PluginHelper
{
    /// <summary>
    /// Summary description for WFParms.
    /// </summary>
    public class WFParms
    {
        static ResourceManager rm = new ResourceManager("ZenteVex.PluginHelper.PluginHelper", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Name-to-value table filled by parse; a value is null when its token had no '=' and
        /// valRequired was false.
        /// </summary>
        Hashtable _parms;

        /// <summary>
        /// WFParms constructor
        /// </summary>
        public WFParms()
        {
            _parms = new Hashtable();
        }


        /// <summary>
        /// WFParms constructor
        /// </summary>
        /// <param name="o"></param>
        public WFParms(WFParms o)
        {
            // Hashtable.Clone copies the key and value references, so later adds or removes on
            // either instance do not affect the other.
            _parms = (Hashtable)o._parms.Clone();
        }

        /// <summary>
        /// Split a given string
        /// </summary>
        /// <param name="theText"></param>
        /// <returns></returns>
        private string[] SplitQuoted(string theText)
        {
            return SplitQuoted(theText, ",", @"""""");
        }

        /// <summary>
        /// Split a given string based on separator
        /// </summary>
        /// <param name="theText"></param>
        /// <param name="theSeparator"></param>
        /// <returns></returns>
        private string[] SplitQuoted(string theText, string theSeparator)
        {
            return SplitQuoted(theText, theSeparator, @"""""");
        }

        /// <summary>
        /// Split a given string based on separator and quotes
        /// </summary>
        /// <param name="theText"></param>
        /// <param name="theSeparator"></param>
        /// <param name="theQuotes"></param>
        /// <returns></returns>
        private string[] SplitQuoted(string theText, string theSeparator, string theQuotes)
        {
            ArrayList theValues = new ArrayList();
            // The first character of theQuotes opens a quoted token and the last one closes it;
            // the default two-character string of double quotes makes both a double quote.
            string theStartQuote = Regex.Escape(theQuotes.Substring(0, 1));
            string theEndQuote = Regex.Escape(theQuotes.Substring(theQuotes.Length - 1, 1));
            // With the defaults this builds \s*("([^"]*)"|([^,]+))\s*, where group 2 is the text
            // inside quotes and group 3 is an unquoted run up to the next comma. Quotes protect a
            // token only when it starts with one: name="a,b" splits into name="a and b". The
            // separator goes into a character class unescaped, so its characters act as a set.
            string theMatcher = @"\s*(" + theStartQuote + @"([^" + theEndQuote + @"]*)" + theEndQuote + @"|" + @"([^" + theSeparator + @"]+))\s*";
            // Text between matches, such as the separators, is skipped, so a,,b yields just a and
            // b.
            foreach (Match theMatch in Regex.Matches(theText, theMatcher))
            {
                // For a=1, "b=x,y" the first match fills group 3 with a=1, and the second leaves
                // group 3 empty with group 2 holding b=x,y. An unquoted token keeps any spaces
                // before its separator, which callers trim.
                string theValue = theMatch.Groups[3].Value;
                // An empty group 3 means the quoted branch matched, so group 2 is used, and a
                // quoted "" gives an empty token.
                if ((theValue == null) || (theValue.Length == 0))
                {
                    theValues.Add(theMatch.Groups[2].Value);
                }
                else
                {
                    theValues.Add(theValue);
                }
            }
            return (string[])theValues.ToArray(typeof(string));
        }

        /// <summary>
        /// Parse the given arguments.
        /// </summary>
        /// <param name="theArguments"></param>
        /// <returns></returns>
        private Hashtable ParseArguments(string theArguments)
        {
            string[] theTokens = SplitQuoted(theArguments);
            Hashtable theArgs = new Hashtable();
            for (int theIndex = 0, theCount = theTokens.Length; theIndex < theCount; theIndex++)
            {
                string theToken = theTokens[theIndex];
                // Removes one leading and one trailing double quote that survived through the
                // unquoted branch.
                if (theToken.StartsWith("\""))
                {
                    theToken = theToken.Substring(1);
                }
                if (theToken.EndsWith("\""))
                {
                    theToken = theToken.Substring(0, theToken.Length - 1);
                }
                int theDelimiter = theToken.IndexOf("=");
                if (theDelimiter != -1)
                {
                    // Keys are lower-cased and split at the first '=', so x=a=b stores x with a=b.
                    // A repeated key overwrites the earlier value.
                    theArgs[theToken.Substring(0, theDelimiter).ToLower()] = theToken.Substring(theDelimiter + 1);
                }
                else
                {
                    // Any token without '=' aborts the whole parse with an exception that names
                    // that token.
                    string strMsg = String.Format(rm.GetString("PluginHelper.WFParms.InvalidArgument"), theTokens[theIndex]);
                    throw (new Exception(strMsg));
                }
            }
            return theArgs;
        }

        /// <summary>
        /// Constructs a tag based arguments
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="valRequired"></param>
        public void parse(string parms, bool valRequired)
        {
            if ((parms == null) || (parms.Length == 0))
                return;
            // array of tokens (name=value)
            string[] tokens = SplitQuoted(parms);
            for (int i = 0; i < tokens.Length; i++)
            {
                string s = tokens[i];
                s = s.Trim();
                int next_eq = s.IndexOf("=");
                if (next_eq != -1)
                {
                    // The first occurrence of a key wins: a later duplicate, or a key left by an
                    // earlier parse call, is skipped. Keys and values are trimmed but keep their
                    // case.
                    if (_parms.Contains(s.Substring(0, next_eq).Trim())) continue;
                    _parms.Add(s.Substring(0, next_eq).Trim(),
                               s.Substring(next_eq + 1).Trim());
                }
                else
                {
                    // A token lacking '=' throws here, with the whole parameter string in the
                    // message; pairs added before it stay in _parms.
                    if (valRequired)
                    {
                        string strMsg = String.Format(rm.GetString("PluginHelper.WFParms.MissingParameter"),
                                                      parms);
                        throw (new Exception(strMsg));
                    }
                    else
                    {
                        if (_parms.Contains(s)) continue;
                        // A bare name is stored with a null value, so getParm returns null for it
                        // just as for an absent key; getKeys tells the two apart.
                        _parms.Add(s, null);
                    }
                }
            }
        }

        /// <summary>
        /// Make the given string into array of values
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArrayList makeParmArray(string parms)
        {
            if ((parms == null) || (parms.Length == 0))
                return null;
            // array of tokens (name=value)
            string[] tokens;
            ArrayList retVals = new ArrayList();
            {
                tokens = SplitQuoted(parms);
                for (int i = 0; i < tokens.Length; i++)
                {
                    string s = tokens[i];
                    s = s.Trim();
                    int next_eq = s.IndexOf("=");
                    // Each entry is a name/value pair split at the first '='. A token without '='
                    // gets an empty value, so a,b=2 gives [a,""] and [b,"2"].
                    string[] t = new string[2];
                    if (next_eq != -1)
                    {
                        t[0] = s.Substring(0, next_eq).Trim();
                        t[1] = s.Substring(next_eq + 1).Trim();
                    }
                    else
                    {
                        t[0] = s;
                        t[1] = "";
                    }
                    retVals.Add(t);
                }
                return retVals;
            }
        }

        /// <summary>
        /// gets the given key values
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getParm(string key)
        {
            // The as cast yields null for absent keys and for names stored without a value; lookup
            // is case-sensitive.
            return _parms[key] as string;
        }

        /// <summary>
        /// Gets the keys
        /// </summary>
        /// <returns></returns>
        public string[] getKeys()
        {
            string[] keys = new string[_parms.Count];
            int n = 0;
            // Keys come out in Hashtable enumeration order, not the order in which they were
            // parsed.
            foreach (string s in _parms.Keys)
            {
                keys[n++] = s;
            }
            return keys;
        }

        /// <summary>
        /// Removes the given key from _parms
        /// </summary>
        /// <param name="theKey"></param>
        public void Remove(string theKey)
        {
            // Removing an absent key does nothing.
            _parms.Remove(theKey);
        }
    }
}
