/*
 * Base class for controls that fill resource templates; subclasses call getVariantValue so that an
 * entry in DeploymentVariants can replace a property's value.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    abstract class FormCustomControl : FormControl
    {
        public Dictionary<string, DeploymentVariant> DeploymentVariants;
        public abstract string processCustomControl();
        public string binding { get; set; }
        public string ProcessDefinitionName { get; set; }
        public string SolutionName { get; set; }

        /// <summary>
        /// Tries binding&gt;parameter, then binding&amp;gt;parameter, then defaultValue, and
        /// escapes the winner with Utils.XmlEscape. DeploymentVariants must be non-null. A matching
        /// variant's Value is used even when null or empty, so its DefaultValue is ignored.
        /// </summary>
        protected string getVariantValue(string binding, string parameter, string defaultValue)
        {
            string key = binding + ">" + parameter;
            string escapedKey = binding + "&gt;" + parameter;
            if (DeploymentVariants.ContainsKey(key))
            {
                return escapeString(DeploymentVariants[key].Value);
            }
            else if (DeploymentVariants.ContainsKey(escapedKey))
            {
                return escapeString(DeploymentVariants[escapedKey].Value);
            }
            else
            {
                return escapeString(defaultValue);
            }
        }

        private string escapeString(string s)
        {
            if (s == null)
            {
                return null;
            }
            else
            {
                return Utils.XmlEscape(s);
            }
        }
    }
}
