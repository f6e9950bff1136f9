namespace Talberen.Solution
{
	#region Solution Type defintion

	/// <summary>
	/// Represents the solution type.
	/// </summary>
	public enum SolutionType
	{
		/// <summary>
		/// Zero is the default value of any field of this type, so an unset solution type reads as
		/// None.
		/// </summary>
		None = 0,	/// <summary>Unknown solution type</summary>
		Forms,    /// <summary>Solution with forms</summary>
		Documents	/// <summary>Solution with document libraries</summary>
	}

    /// <summary>
	/// System usage level enumeration 
	/// </summary>
	public enum SystemUsageLevel
	{
		/// <summary>
		/// Numbering starts at 1, so a default-initialized field holds no named level.
		/// </summary>
		Low = 1,
		Medium = 2, 
		High = 3
	}

	#endregion
}
