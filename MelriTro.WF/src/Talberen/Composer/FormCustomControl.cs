using System.Collections.Generic;
using System.Security;
namespace Talberen.Composer
{
    /// <summary>
    /// Base class for controls rendered from templates. Subclasses fill a table of placeholders,
    /// and getVariantValue lets deployment settings take precedence over the designed defaults.
    /// </summary>
    abstract class FormCustomControl : FormControl
    {
        /// <summary>
        /// This may be null, in which case only the defaults are used.
        /// </summary>
        public Dictionary<string, DeploymentVariant> DeploymentVariants;

        /// <summary>
        /// Returns SDL that represents the custom control
        /// </summary>
        public abstract string processCustomControl();

        #region properties
        public string binding { get; set; }
        public string ProcessDefinitionName { get; set; }
        public string SolutionName { get; set; }
        #endregion

        protected string getVariantValue(string binding, string parameter, string defaultValue)
        {
            // The key is binding + ">" + parameter, for example "/my:F1>Query". The form written
            // with the &gt; entity is also accepted, because keys may be stored XML-escaped.
            string key = binding + ">" + parameter;
            string keyWithAmp = binding + "&gt;" + parameter;

            if (DeploymentVariants != null)
            {
                // The plain ">" key takes precedence when both forms exist.
                if (DeploymentVariants.ContainsKey(key))
                {
                    return escapeString(DeploymentVariants[key].Value);
                }
                
                if (DeploymentVariants.ContainsKey(keyWithAmp))
                {
                    return escapeString(DeploymentVariants[keyWithAmp].Value);
                }
            }
            return escapeString(defaultValue);
        }

        private string escapeString(string s)
        {
            // A null value stays null, so ReplaceKeys receives null rather than "" for unset
            // values.
            return (s == null) ? null : SecurityElement.Escape(s);
        }
    }
}
