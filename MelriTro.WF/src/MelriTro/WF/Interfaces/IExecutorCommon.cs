/*
 * Runs a named plugin with a dictionary of arguments and returns a bool.
 */
using System.Collections.Generic;

namespace MelriTro.WF.Interfaces
{
	public interface IExecutorCommon
	{
		bool ExecutePlugin(string pluginName, Dictionary<object, object> jobAruguments);
	}
}
