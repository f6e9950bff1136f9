namespace MelriTro.SharedInfra.Models
{
	/// <summary>
	/// Save is neither Rejected nor Approved.
	/// </summary>
	public enum Decision
	{
		Rejected,
		Approved,
		Save,
		Submited
	}

	/// <summary>
	/// Byte enum; the name-matching modes are starts-with, ends-with and contains.
	/// </summary>
	public enum EnumOutOfOfficeDelegationType : byte
	{
		All,
		NameStartsWith,
		NameEndsWith,
		NameContains
	}

	public enum EnumOutOfOfficeDelegationStatusType : byte
	{
		/// <summary>
		/// Deleted is 0, so a status that was never set reads as Deleted.
		/// </summary>
		Deleted, // The Delegation Deleted
		Active, // The Delegation is Active
		Expired //The Delegation is Expired
	}
}
