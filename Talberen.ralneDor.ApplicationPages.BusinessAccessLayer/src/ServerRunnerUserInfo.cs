/*
 * Abstract base for subclasses, holding an authentication flag, a success flag, a credentials
 * string and an error string, each passed straight through to its own backing field.
 */
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public abstract class ServerRunnerUserInfo
    {
        private bool _IsAuthenticated;

        public bool IsAuthenticated
        {
            get { return _IsAuthenticated; }
            set { _IsAuthenticated = value; }
        }
        /// <summary>
        /// Success and Error are set independently; nothing here keeps them consistent.
        /// </summary>
        private bool _Success;

        public bool Success
        {
            get { return _Success; }
            set { _Success = value; }
        }
        private string _SAPCredentials;

        public string SAPCredentials
        {
            get { return _SAPCredentials; }
            set { _SAPCredentials = value; }
        }
        private string _Error;

        public string Error
        {
            get { return _Error; }
            set { _Error = value; }
        }

    }
}
