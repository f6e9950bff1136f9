namespace Talberen.Core.FinxServiceProxy.Data.CommonData
{
    /// <summary>
    /// This class is used to provide user roles.
    /// </summary>
    public class UserRoles
    {
        /// <summary>
        /// Defaults to true, so a new instance grants the runner role until it is set to false.
        /// </summary>
        private bool runner = true;

        public bool Runner
        {
            get { return runner; }
            set { runner = value; }
        }
    }
}
