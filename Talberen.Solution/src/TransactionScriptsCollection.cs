/*
 * Keeps the list of TRANSACTION script entries and requires script names and web service names
 * each to be unique, ignoring case. Every add goes through AddScript(ITalberenScript), which
 * checks both names before appending. Lookups scan the list and return the first match or null.
 * Removal finds the entry by name and then removes it by Id-based equality.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Talberen.Solution
{
    public class TransactionScriptsCollection : ITalberenScriptsCollection
    {
        private List<TransactionScript> _scripts;
        public TransactionScriptsCollection()
        {
            this.Scripts = new List<TransactionScript>();
        }

        public List<TransactionScript> Scripts
        {
            get 
            {
                return _scripts;
            }
            set 
            {
                _scripts = value;
            }
        }

        public ITalberenScript this[int i]
        {
            get
            {
                return Scripts[i];
            }
        }

        /// <summary>
        /// Both checks run first. A duplicate script name is reported before a duplicate web
        /// service name, and anything other than a TransactionScript is refused outright.
        /// </summary>
        public void AddScript(ITalberenScript script)
        {
            if (script is TransactionScript)
            {
                bool duplicate = IsDuplicateScript(script.ScriptName);
                // With an entry "Order.txr" using web service "Order", adding "order2.txr" with
                // web service name "ORDER" fails with the web service message, because the
                // comparison ignores case.
                bool isDuplicateWS = IsDuplicateWebService(script.WebServiceName);
                if (!duplicate)
                {
                    if (!isDuplicateWS)
                    { 
                        Scripts.Add((TransactionScript)script); 
                    }
                    else
                    {
                        throw new Exception("Unable to add script. \nError: Duplicate WebService name.");
                    }
                }
                else
                {
                    throw new Exception("Unable to add script. \nError: Duplicate Script name.");
                }
            }
            else
            {
                throw new Exception("Script is not a TRANSACTION script.");
            }
        }

        public ITalberenScript AddScript(string filePath, string webServiceName, string webServiceDescription, bool rePublish)
        {
            TransactionScript script = new TransactionScript(filePath, webServiceName, webServiceDescription, rePublish);
            this.AddScript(script);
            return script;
        }

        /// <summary>
        /// Both names come from the path through TransactionScript's constructor. If "Other.txr"
        /// already uses web service name "order", adding "D:\a\Order.txr" fails on the derived name
        /// "Order".
        /// </summary>
        public ITalberenScript AddScript(string filePath)
        {
            TransactionScript script = new TransactionScript(filePath);
            this.AddScript(script);
            return script;
        }

        /// <summary>
        /// Returns false on an empty list or when no name matches. List.Remove then compares by Id.
        /// </summary>
        public bool RemoveScript(string scriptName)
        {
            bool found = false;
            if (Scripts.Count > 0)
            {
                TransactionScript script = (TransactionScript)GetScriptByName(scriptName);
                if (script != null)
                    found = Scripts.Remove(script);
            }
            return found;
        }

        /// <summary>
        /// Matches on the Id inherited from GuidIdentifiableCommon.
        /// </summary>
        public ITalberenScript GetScriptByGuid(Guid guid)
        {
            ITalberenScript script = _scripts.Find(delegate(TransactionScript displayScript)
            {
                return (displayScript.Id == guid);
            });
            return script;
        }

        public ITalberenScript GetScriptByName(string scriptName)
        {
            ITalberenScript script = _scripts.Find(delegate(TransactionScript displayScript)
            {
                return (String.Compare(displayScript.ScriptName, scriptName, StringComparison.InvariantCultureIgnoreCase) == 0);
            });
            return script;
        }

        public bool IsDuplicateScript(string scriptName)
        {
            return (this.GetScriptByName(scriptName) != null);
        }

        /// <summary>
        /// A null name matches an entry whose name is null, since String.Compare treats two nulls
        /// as equal.
        /// </summary>
        public bool IsDuplicateWebService(string webServiceName)
        {
            ITalberenScript script = _scripts.Find(delegate(TransactionScript displayScript)
            {
                return (String.Compare(displayScript.WebServiceName, webServiceName, StringComparison.InvariantCultureIgnoreCase) == 0);
            });
            return (script != null);
        }

        public int GetScriptsCount()
        {
            return Scripts.Count;
        }
    }
}
