/*
 * Describes a named, GUID-identified deployment profile that maps each deployment variant to an
 * entry and holds deployment scripts. Callers pass the transaction and query script lists, and the
 * variant array where needed, to refresh its scripts and to check it.
 */
using System.Collections.Generic;

namespace Talberen.Solution
{
	public interface IDeploymentProfile : IGuidIdentifiable
	{
		string GetName();
		string GetDescription();
        string GetCentral();

		IDeploymentProfileEntry GetEntry(IDeploymentVariant theVariant);
		DeploymentProfileScript[] GetScripts();

		void UpdateScriptCollection(List<TransactionScript> transactionScripts, List<QueryScript> queryScripts);
		void UpdateScriptVariant(List<TransactionScript> transactionScripts, List<QueryScript> queryScripts, IDeploymentVariant[] theVariants);
        /// <summary>
        /// Returns whether the profile is valid and passes error messages back through the out
        /// list.
        /// </summary>
        bool Validate(out List<string> pstrErrorList, bool pblnIsEnterpriseMode, IDeploymentVariant[] theVariants);

		bool HasSAPProduction();
	}
}
