using System.Diagnostics.CodeAnalysis;

namespace MelriTro.WF.Models
{
	/// <summary>
	/// The plural name breaks a naming rule, so the analyzer warning is suppressed.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
	public enum FormValidatorStatus : short
	{
		/// <summary>
		/// Values run from least to most severe: OK is 0, Warn 1, Error 2.
		/// </summary>
		OK, Warn, Error,
		/// <summary>
		/// Names that validator plug-ins use for OK and Error.
		/// </summary>
		Success = OK, ValidatorError = Error
	}
}
