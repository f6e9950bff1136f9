namespace MelriTro.SharedInfra.Enums
{
	/// <summary>
	/// Default through CyberSafeSSO take 0 to 6 implicitly, and Login continues at 7.
	/// </summary>
	public enum EnumSapAuthType
	{
		Default=0,
		ActivateSNC,
		SAPEnterprisePortal,
		SiteMinder,
		X509,
		SAPSSO,
		CyberSafeSSO,
		Login = 7,
		SingleSignOn = 8,
		SingleSignOnTicket = 9,
		SncLogonWithUserPasswod = 10
	}
}
