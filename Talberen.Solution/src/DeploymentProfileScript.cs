/*
 * Holds one script setting of a deployment profile: the script name, the SAP server text, whether
 * it posts as a system user and with which user name, and whether it is a transaction or a query
 * script. DeploymentProfile keeps these in its script collection. UpdateScriptCollection matches
 * each one to a script by case-insensitive name and copies these settings onto it.
 */
namespace Talberen.Solution
{
    public class DeploymentProfileScript
    {

        private string _scriptName;
        private string _sapServerName;
        private bool _isSystemPost;
        private string _userName;
        private DeploymentVariantSource _source;

        public DeploymentProfileScript()
        {
        }

        public DeploymentProfileScript(string theName, DeploymentVariantSource theSource)
        {
            _scriptName = theName;
            _source = theSource;
        }

        public string ScriptName
        {
            get
            {
                return _scriptName;
            }
            set
            {
                _scriptName = value;
            }
        }

        /// <summary>
        /// DeploymentProfile reads this as prefix:server-client. For "production:srv1-100", ':' is
        /// at 10 and '-' at 15, giving server "srv1" and client "100". HasSAPProduction compares
        /// the part before ':' with "production".
        /// </summary>
        public string SapServerName
        {
            get
            {
                return _sapServerName;
            }
            set
            {
                _sapServerName = value;
            }
        }

        public bool IsSystemPost
        {
            get
            {
                return _isSystemPost;
            }
            set
            {
                _isSystemPost = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        /// <summary>
        /// Decides which list UpdateScriptCollection searches: Transaction selects the transaction
        /// scripts, and any other value selects the query scripts.
        /// </summary>
        public DeploymentVariantSource Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }
    }
}
