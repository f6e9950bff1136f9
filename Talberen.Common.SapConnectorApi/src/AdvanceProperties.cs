/*
 * Carries optional per-connection settings as plain get/set values with defaults: both flags start
 * off, the GUI launch mode starts as LaunchGui.No, and the system user starts as an empty string
 * rather than null.
 */
using Talberen.Common.SapConnectorApi.Resource;

namespace Talberen.Common.SapConnectorApi
{
	public class AdvanceProperties
	{
		private bool traceOn= false;
		private bool aBAPDebugOn= false;
		private LaunchGui launchGui = LaunchGui.No;
		public AdvanceProperties()
		{
			SystemUser = string.Empty;
		}
		public bool TraceOn
		{
			get{return traceOn;}
			set{traceOn= value;}
		}
		public bool ABAPDebugOn
		{
			get{return aBAPDebugOn;}
			set{aBAPDebugOn= value;}
		}
		public LaunchGui LaunchGui 
		{
			get{return launchGui;}
			set{launchGui= value;}
		}

        public string SystemUser { get; set; }
	}
}
