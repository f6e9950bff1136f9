namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// Constant names differ from their display values, for example RunShuttle is "RUNNER for
	/// TRANSACTION".
	/// </summary>
	public struct ProductType
	{
		public const string TransactionShuttle = "TRANSACTION";
		public const string RunShuttle = "RUNNER for TRANSACTION";
        public const string QueryShuttle = "QUERY";
        /// <summary>
        /// XShuttle is the query runner and RalneDor is the central product, as their values show.
        /// </summary>
        public const string XShuttle = "RUNNER for QUERY";
        public const string RalneDor = "CENTRAL";
	    public const string TalberenDirect = "Talberen Direct";
        public const string TalberenForms = "Talberen Forms";
        public const string TalberenRunner = "Talberen Runner";
	    /// <summary>
	    /// TalberenStudio maps to the "Workgroup Studio" label.
	    /// </summary>
	    public const string TalberenStudio  = "Workgroup Studio";
        public const string EnterpriseStudio = "Enterprise Studio";
        public const string Professional  = "Professional";
        public const string Standard = "Standard";
        public const string Reviewer = "Reviewer";
        public const string All = "All";
        public const string TalberenQueryForms = "QUERY Web Services";
        public const string TalberenTransactionForms = "TRANSACTION Web Services";
	}
}
