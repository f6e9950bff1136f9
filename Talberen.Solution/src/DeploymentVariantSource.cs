/*
 * Lists the kinds of solution item a deployment variant can come from.
 */
namespace Talberen.Solution
{
	public enum DeploymentVariantSource
	{
		Form,
		Data,
		Query,
		Transaction,
		Workflow,
		Swimlane
	}
}
