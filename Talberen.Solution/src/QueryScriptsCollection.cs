/*
 * Keeps query scripts in a plain list and applies every rule at add time: the script must be a
 * QueryScript, and neither its script name nor its web service name may match an existing entry
 * under invariant-culture case-insensitive comparison. Lookups by id, name and web service name
 * are linear Find scans over the same list, and removal reuses the name lookup.
 */
namespace Talberen.Solution
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Script names and web service names must both be unique, ignoring case.
    /// </summary>
    public class QueryScriptsCollection : ITalberenScriptsCollection
    {
        private List<QueryScript> _scripts;

        public QueryScriptsCollection()
        {
            Scripts = new List<QueryScript>();
        }

        /// <summary>
        /// XmlSerializer skips this list, and assigning a new list through the setter bypasses the
        /// uniqueness checks in AddScript.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<QueryScript> Scripts
        {
            get { return _scripts; }
            set { _scripts = value; }
        }

        public ITalberenScript this[int i]
        {
            get { return (Scripts[i]); }
        }

        /// <summary>
        /// Name duplication is checked first, so a script that clashes on both reports the name
        /// clash.
        /// </summary>
        public void AddScript(ITalberenScript script)
        {
            // Any other ITalberenScript implementation is rejected before any lookup runs.
            if (script is QueryScript)
            {
                // check for duplicate script name and duplicate web service name
                bool isDuplicateName = IsDuplicateScript(script.ScriptName);
                // Both scans run before either result is tested; for example, adding "Orders" when
                // "orders" already exists throws the name error even if the web service name is
                // new.
                bool isDuplicateWeb = IsDuplicateWebService(script.WebServiceName);

                if (!isDuplicateName)
                {
                    if (!isDuplicateWeb)
                    {
                        Scripts.Add((QueryScript)script);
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
                throw new Exception("Script is not a QUERY script.");
            }
        }

        public ITalberenScript AddScript(string filePath, string webServiceName, string webServiceDescription, bool rePublish)
        {
            // Usage level is fixed at Low and the last two arguments at false and 0; a duplicate
            // throws after construction, so the new script is never returned.
            QueryScript script = new QueryScript(filePath, webServiceName, webServiceDescription, rePublish, SystemUsageLevel.Low, false, 0);

            AddScript(script);

            return script;
        }

        public ITalberenScript AddScript(string filePath)
        {
            // Uniqueness is checked against whatever names this constructor gives the script.
            QueryScript script = new QueryScript(filePath);

            AddScript(script);

            return script;
        }

        /// <summary>
        /// Returns false when no script matches the name case-insensitively.
        /// </summary>
        public bool RemoveScript(string scriptName)
        {
            bool theResult = false;

            if (Scripts.Count > 0)
            {
                // Only the first case-insensitive match is removed, which is enough while
                // AddScript keeps names unique.
                QueryScript s = (QueryScript)GetScriptByName(scriptName);
                if (s != null)
                {
                    theResult = Scripts.Remove(s);
                }
            }
            return theResult;
        }

        public ITalberenScript GetScriptByGuid(Guid guid)
        {
            // Returns null when no script has this id.
            return _scripts.Find((QueryScript l) => { return l.Id == guid; });
        }

        public ITalberenScript GetScriptByName(string scriptName)
        {
            return _scripts.Find((QueryScript l) => { return string.Compare(l.ScriptName, scriptName, StringComparison.InvariantCultureIgnoreCase) == 0; });
        }

        public bool IsDuplicateScript(string scriptName)
        {
            bool isDuplicate = GetScriptByName(scriptName) != null;

            return isDuplicate;
        }

        public bool IsDuplicateWebService(string webServiceName)
        {
            // string.Compare treats two nulls as equal, so a null web service name counts as a
            // duplicate of any stored script whose web service name is also null.
            ITalberenScript result = _scripts.Find((QueryScript l) => { return string.Compare(l.WebServiceName, webServiceName, StringComparison.InvariantCultureIgnoreCase) == 0; });
            bool isDuplicate = result != null;

            return isDuplicate;
        }

        public int GetScriptsCount()
        {
            return Scripts.Count;
        }
    }
}
