/*
 * Describes a GUID-identified deployment variant with its texts, default value and source kind.
 */
namespace Talberen.Solution
{
	public interface IDeploymentVariant : IGuidIdentifiable
	{
		string GetSignature();
		string GetSummary();
		string GetDetail();
		string GetDefaultValue();
		DeploymentVariantSource GetSource();
	}
}
