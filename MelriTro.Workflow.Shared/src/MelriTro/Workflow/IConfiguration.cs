using System;
using System.Collections;

using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow 
{
	/// <summary>
	/// Common interface for obtaining system configuration properties.
	/// </summary>
	public interface IConfiguration
	{
        /// <summary>
        /// Returns a value stored in protected form as plain text.
        /// </summary>
        string GetPValue(string theKey);
        string GetValue(string theKey);

		/// <summary>
		/// Returns the value given a key.
		/// If the value is not set, the default value will be returned.
		/// </summary>
		/// <param name="theKey"></param>
		/// <param name="theDefault"></param>
		/// <returns></returns>
		string GetValue(string theKey, string theDefault);

        /// <summary>
        /// Looks a value up for a specific tenant, team space and list. Implementations may throw
        /// NotSupportedException.
        /// </summary>
        string GetValue(string theKey, string theDefault, string theTenantGuid, string theTeamSpaceGuid, string theListGuid);
        string GetValue(string theKey, string theDefault, Guid theTenantGuid, Guid theTeamSpaceGuid,  Guid theListGuid);


        /// <summary>
        /// Returns the entire set of properties for this context, which
        /// would include those it inherits, overrides and possibly new ones.
        /// Any modifications to this hastable are not persisted. SetValue 
        /// must be called to persist a change.
        /// </summary>
        /// <returns></returns>
        Hashtable GetHashtable();

        SVConfigurationContext GetConfigurationContext();

        void SetConfigurationContext(SVConfigurationContext theConfigurationContext);

        bool IsValid();
    }
}
