/*
 * Lists the states a deployment profile entry can be in.
 */
namespace Talberen.Solution
{
	public enum DeploymentProfileEntryDisposition
	{
		Current,
		Deleted,
		New
	}
}
