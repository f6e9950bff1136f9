/*
 * Internal contract for a scanner that adds variants found in a solution model to an untyped list.
 */
using System.Collections;

namespace Talberen.Solution
{
	internal interface IDeploymentVariantScanner
	{
		void Scan(SolutionModel theSolutionModel, ArrayList theVariantContainer);
	}
}
