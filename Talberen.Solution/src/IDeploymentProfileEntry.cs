/*
 * Reports one variant's value within a profile and that value's disposition.
 */
namespace Talberen.Solution
{
	public interface IDeploymentProfileEntry
	{
		DeploymentProfileEntryDisposition GetDisposition();
		string GetValue();
	}
}
