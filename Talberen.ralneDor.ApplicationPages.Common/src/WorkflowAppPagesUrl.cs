namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// Relative page URLs; fill the placeholders with string.Format.
	/// </summary>
	public struct WorkflowAppPagesUrl
	{
		/// <summary>
		/// Complete history page URL = "_layouts/history.zentevex.aspx?View=RunningOrCompleted&ReferenceId={0}"
		/// </summary>
		public const string HistoryPageURL = "_layouts/history.zentevex.aspx?View=RunningOrCompleted&ReferenceId={0}";

		/// <summary>
		/// Complete workflow start page URL = _layouts/router_select.zentevex.aspx?FileName={0}&ListGuid={1}&ListName={2}&ReferenceId={3}&id={4}
		/// </summary>
		public const string StartPageURL = "_layouts/router_select.zentevex.aspx?FileName={0}&ListGuid={1}&ListName={2}&ReferenceId={3}&id={4}";
	}
}
