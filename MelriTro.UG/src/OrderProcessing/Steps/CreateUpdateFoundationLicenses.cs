/*
 * Turns the foundation entries of an order into stored foundation license records, creating new
 * ones and refreshing the metadata of existing ones. Execute builds a create list from entries
 * whose action is "create". It builds an update list from entries whose license id already matches
 * a stored record. Each new record is attached to the license found by its CRM license id, and new
 * and updated records go to the foundation repository. One SaveChangesAsync call then commits them
 * together. Revert does nothing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.UG.OrderProcessing.Steps
{
    public class CreateUpdateFoundationLicenses : IOrderStep
    {
        #region Private Variables

        private readonly ILogger<CreateUpdateFoundationLicenses> log = null;
        private readonly ILicenseRepository licenseRepository = null;
        private readonly IFoundationRepository foundationRepository = null;

        #endregion Private Variables

        #region Constructor

        public CreateUpdateFoundationLicenses(Microsoft.Extensions.Logging.ILoggerFactory logger,
                                              IFoundationRepository foundationRepository,
                                              ILicenseRepository licenseRepository)
        {
            this.log = new Microsoft.Extensions.Logging.Logger<CreateUpdateFoundationLicenses>(logger);
            this.foundationRepository = foundationRepository;
            this.licenseRepository = licenseRepository;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Returns true once the save completes; any exception is logged and rethrown.
        /// </summary>
        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            try
            {
                log.LogDebug("Entering CreateUpdateFoundationLicenses step");

                List<MelriTro.DAL.Foundation> lstFoundationLicenseToBeCreated = GetFoundationLicenseToCreate(orderContext);
                List<MelriTro.DAL.Foundation> lstFoundationLicenseToBeUpdated = await GetFoundationLicenseToUpdate(orderContext);

                // Add newly created foundation license record(s)
                foreach (var foundation in lstFoundationLicenseToBeCreated)
                {
                    // The license is looked up by the entry's CRM license id, and the first match
                    // is used; both the navigation and the LicenseId key are set from it.
                    foundation.License = licenseRepository.Get(x => x.CRMLicenseId == foundation.CRMLicenseId).FirstOrDefault();
                    foundation.LicenseId = foundation.License.LicenseId;
                    foundationRepository.Add(foundation);
                }

                // update exsting foundation license record(s)
                foreach (var foundation in lstFoundationLicenseToBeUpdated)
                {
                    foundationRepository.Update(foundation);
                }

                // One save commits every add and update from both lists together.
                var rowsAffected = await foundationRepository.SaveChangesAsync();
                log.LogDebug("Exiting CreateUpdateFoundationLicenses step");
                return true;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Exception");
                throw;
            }
        }

        /// <summary>
        /// Nothing is undone by this step, so records saved by Execute stay in place.
        /// </summary>
        public void Revert()
        {
        }

        #endregion Public Methods

        #region Private Methods

        private List<MelriTro.DAL.Foundation> GetFoundationLicenseToCreate(OrderProcessingContext orderContext)
        {
            log.LogDebug("Entering...GetFoundationLicenseCollection.");

            List<MelriTro.DAL.Foundation> lstFoundationLicenseToBeCreated = new List<MelriTro.DAL.Foundation>();

            string action = string.Empty;
            string foundationType = string.Empty;
            string licenseId = string.Empty;
            string fndId = string.Empty;
            string customerId = string.Empty;
            string customerName = string.Empty;
            string metaDataXml = string.Empty;
            // The switch has only a "create" case, so entries with any other action (compared in
            // lower case) add nothing to this list.
            foreach (Foundation foundation in orderContext.Foundations)
            {
                action = foundation.Action;
                MelriTro.DAL.Foundation fnd = new MelriTro.DAL.Foundation();
                switch (action.ToLower())
                {
                    case "create":
                        log.LogDebug("Foundation to craete");
                        fnd.CRMLicenseId = foundation.LicenseId;
                        fnd.Metadata = GetMetaDataXml(foundation.Metadata);
                        fnd.FoundationId = Guid.NewGuid();
                        fnd.CreatedDate = fnd.ModifiedDate = DateTime.UtcNow;

                        fnd.CreatedBy = Guid.NewGuid();

                        string env = foundation.Environment;
                        string type = foundation.Type;

                        // The input is compared case-sensitively with the lowercased enum name.
                        // "sandbox" equals EnvironmentType.SANDBOX.ToString().ToLower() and
                        // selects SANDBOX, while "Sandbox" or an unknown value keeps the
                        // Production default.
                        EnvironmentType envType = EnvironmentType.Production;
                        if (env.Equals(EnvironmentType.Production.ToString().ToLower()))
                        {
                            envType = EnvironmentType.Production;
                        }
                        else if (env.Equals(EnvironmentType.SANDBOX.ToString().ToLower()))
                        {
                            envType = EnvironmentType.SANDBOX;
                        }
                        else if (env.Equals(EnvironmentType.BASE_SANDBOX.ToString().ToLower()))
                        {
                            envType = EnvironmentType.BASE_SANDBOX;
                        }
                        else if (env.Equals(EnvironmentType.POC.ToString().ToLower()))
                        {
                            envType = EnvironmentType.POC;
                        }

                        // The same rule applies to the type: "release" selects RELEASE, and
                        // anything else stays FOUNDATION.
                        FoundationType fndType = FoundationType.FOUNDATION;
                        if (type.Equals(FoundationType.FOUNDATION.ToString().ToLower()))
                        {
                            fndType = FoundationType.FOUNDATION;
                        }
                        else if (type.Equals(FoundationType.RELEASE.ToString().ToLower()))
                        {
                            fndType = FoundationType.RELEASE;
                        }

                        // Both enums are stored as bytes on the record.
                        fnd.EnvironmentType = (byte)envType;
                        fnd.Type = (byte)fndType;
                        lstFoundationLicenseToBeCreated.Add(fnd);

                        break;
                }
            }
            return lstFoundationLicenseToBeCreated;
        }

        /// <summary>
        /// Collects stored records matching any entry with a non-empty LicenseId, whatever its
        /// action, and replaces their metadata. The lookups are awaited one entry at a time.
        /// </summary>
        private async Task<List<MelriTro.DAL.Foundation>> GetFoundationLicenseToUpdate(OrderProcessingContext orderContext)
        {
            List<MelriTro.DAL.Foundation> lstFoundationLicenseToBeUpdated = new List<MelriTro.DAL.Foundation>();
            foreach (Foundation fnd in orderContext.Foundations)
            {
                if (!string.IsNullOrEmpty(fnd.LicenseId))
                {
                    log.LogDebug("Calling...GetByCRMLicenseId");

                    MelriTro.DAL.Foundation lstExistingfoundation = await foundationRepository.GetSingle(x => x.CRMLicenseId == fnd.LicenseId);
                    if (lstExistingfoundation != null)
                    {
                        log.LogDebug("Got foundation to update");
                        lstExistingfoundation.Metadata = GetMetaDataXml(fnd.Metadata);
                        lstFoundationLicenseToBeUpdated.Add(lstExistingfoundation);
                    }
                }
            }
            return lstFoundationLicenseToBeUpdated;
        }

        /// <summary>
        /// Wraps AllowedInstances in a fixed XML shape. A value of 3 gives
        /// "&lt;Metadata&gt;&lt;AllowedInstances&gt;3&lt;/AllowedInstances&gt;&lt;/Metadata&gt;".
        /// </summary>
        private string GetMetaDataXml(FoundationMetadata metaData)
        {
            string strMetaDataXml = "<Metadata><AllowedInstances>{0}</AllowedInstances></Metadata>";
            strMetaDataXml = string.Format(strMetaDataXml, metaData.AllowedInstances);
            return strMetaDataXml;
        }

        #endregion Private Methods
    }
}
