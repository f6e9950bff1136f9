namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// This is enumration for SP list job account settings
	/// </summary>
	public enum SplistAccountType
	{
		/// <summary>
		/// AppPool is 0, so an unset value selects the application pool account.
		/// </summary>
		SiteApplicationPoolAccount = 0,
		SystemAccount = 1
	}
}
