/*
 * Manages out-of-office delegations, which are records where one user hands work to another for a
 * date range. It works through a repository and a per-request context that supplies the tenant,
 * teamspace and logged-in user. Create maps a model to a data entity, fills its ownership and
 * bookkeeping fields, saves it and returns the new id. GetDelegations returns a deferred query
 * ordered by ordinal, SwapDelegation exchanges the ordinals of two rows, and DeleteDelegations
 * removes or ends rows. With isAdmin set, a caller may act on any delegation in the tenant;
 * otherwise only on their own. Changing methods save first, then audit JSON snapshots built by the
 * two private helpers.
 */
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;
using System;
using System.Collections.Generic;
using System.Linq;
using MelriTro.SharedInfra.Enums;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MelriTro.UG.Services
{
    public class OutOfOfficeDelegationService : MelriTro.SharedInfra.IServices.IOutOfOfficeDelegationService
    {
        private readonly IOutOfOfficeDelegationRepository _outOfOfficeDelegationRepository = null;
        private readonly IAuditLog AuditLogger = null;

        /// <summary>
        /// Per-request context read on every call for the tenant, teamspace and logged-in user ids;
        /// Create and DeleteDelegations read their Value, so those ids must be present there.
        /// </summary>
        FinxContext finxContext;

        private Microsoft.Extensions.Logging.ILogger<OutOfOfficeDelegationService> _logger;

        public OutOfOfficeDelegationService(IOutOfOfficeDelegationRepository outOfOfficeDelegationRepository, FinxContext finxContext, Microsoft.Extensions.Logging.ILogger<OutOfOfficeDelegationService> logger, IAuditLog auditLogger)
        {
            this._outOfOfficeDelegationRepository = outOfOfficeDelegationRepository;
            this.finxContext = finxContext;
            this._logger = logger;
            AuditLogger = auditLogger;

        }

        /// <summary>
        /// Returns Created with the new delegation id, or Conflict when the delegation would point
        /// back at its own owner; nothing is saved in the conflict case.
        /// </summary>
        public async System.Threading.Tasks.Task<ServiceResponse<Guid>> Create(OutOfOfficeDelegationModel outOfOfficeDelegation_Model, bool isAdmin)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<Guid> serviceResponse = new ServiceResponse<Guid>();

            MelriTro.DAL.OutOfOfficeDelegation outOfOfficeDelegation_Dal = UGMap.mapper.Map<OutOfOfficeDelegationModel, MelriTro.DAL.OutOfOfficeDelegation>(outOfOfficeDelegation_Model);
            outOfOfficeDelegation_Dal.CreatedBy = finxContext.LoggedInUserId.Value;
            outOfOfficeDelegation_Dal.CreatedDate = DateTime.UtcNow;
            // Only an admin may create a delegation on behalf of another user; for anyone else the
            // owner is forced to the caller, whatever the model says.
            if (isAdmin)
                outOfOfficeDelegation_Dal.FromUserId = outOfOfficeDelegation_Model.FromUserId;
            else
                outOfOfficeDelegation_Dal.FromUserId = finxContext.LoggedInUserId.Value;
            // The ids are compared by their string forms after the owner is resolved, so a
            // non-admin naming themselves as ToUserId is rejected here too.
            if (string.Equals((outOfOfficeDelegation_Dal.FromUserId.ToString()), (outOfOfficeDelegation_Model.ToUserId.ToString())))
            {
                _logger.LogError("FromUserID and ToUserId cannot be same");
                serviceResponse.AddError("FromUserID and ToUserId cannot be same", "FromUserID and ToUserId cannot be same");
                serviceResponse.ResponseStatus = ResponseStatus.Conflict;
                return serviceResponse;
            }
            string oldValues = string.Empty;
            // Counts every row of the tenant, whatever its status, to pick the next ordinal; with
            // three rows already stored, the new row gets ordinal 4.
            int count = this._outOfOfficeDelegationRepository.Get(x => x.TenantId == finxContext.TenantId).Select(x => x.OutOfOfficeDelegationId).Count();
            outOfOfficeDelegation_Dal.OutOfOfficeDelegationId = Guid.NewGuid();
            outOfOfficeDelegation_Dal.Ordinal = count + 1;
            // New rows start with the ACTIVE value of ExportDataStatus, which GetDelegations later
            // casts to the delegation status enum.
            outOfOfficeDelegation_Dal.Status = (short)ExportDataStatus.ACTIVE;
            outOfOfficeDelegation_Dal.ModifiedDate = DateTime.UtcNow;
            outOfOfficeDelegation_Dal.Type = outOfOfficeDelegation_Model.Type;
            outOfOfficeDelegation_Dal.ModifiedBy = finxContext.LoggedInUserId.Value;
            outOfOfficeDelegation_Dal.TeamspaceId = finxContext.TeamspaceId.Value;
            outOfOfficeDelegation_Dal.TenantId = finxContext.TenantId.Value;
            // The entity returned by Add replaces the local one, so the audit below serializes
            // what the repository holds after saving.
            outOfOfficeDelegation_Dal = this._outOfOfficeDelegationRepository.Add(outOfOfficeDelegation_Dal);
            await this._outOfOfficeDelegationRepository.SaveChangesAsync();

            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetOutOfOfficeDelegationModelValues(outOfOfficeDelegation_Dal);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.OutOfOfficeDelegation, outOfOfficeDelegation_Dal.OutOfOfficeDelegationId, oldValues, newValues, "OutOfOfficeDelegation Created", EnumActivity.Create);
            }

            serviceResponse.ResponseStatus = ResponseStatus.Created;
            serviceResponse.Result = outOfOfficeDelegation_Dal.OutOfOfficeDelegationId;
            _logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Builds the query without running it; callers enumerate or further filter the returned
        /// IQueryable, and the context values are read when it executes.
        /// </summary>
        public ServiceResponse<IQueryable<OdataOutOfOfficeDelegationModel>> GetDelegations(bool isAdmin)
        {
            _logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<OdataOutOfOfficeDelegationModel>>();
            IQueryable<MelriTro.DAL.OutOfOfficeDelegation> OODData = null;
            // Admins see every non-deleted delegation in the tenant; others see only the
            // non-deleted rows they own.
            if (isAdmin)
            {
                OODData = _outOfOfficeDelegationRepository.Get(x => x.TenantId == finxContext.TenantId && x.Status != (short)ExportDataStatus.DELETED);
            }
            else
            {
                OODData = _outOfOfficeDelegationRepository.Get(x => x.FromUserId == finxContext.LoggedInUserId && x.Status != (short)ExportDataStatus.DELETED);
            }

            // Status is computed rather than copied: a row whose EndDate has passed reports
            // Expired whatever its stored status, and otherwise the stored short is cast to the
            // status enum. Display and user names come through the FromUser and ToUser
            // navigations.
            serviceResponse.Result = OODData.Select(x => new OdataOutOfOfficeDelegationModel
            {
                OutOfOfficeDelegationId = x.OutOfOfficeDelegationId,
                FromUserId = x.FromUserId,
                ToUserId = x.ToUserId,
                StartDate = x.StartDate,
                EndDate = x.EndDate,
                Type = (EnumOutOfOfficeDelegationType)x.Type,
                Value = x.Value,
                Status = x.EndDate < DateTime.UtcNow ? EnumOutOfOfficeDelegationStatusType.Expired : (EnumOutOfOfficeDelegationStatusType)x.Status,
                Ordinal = x.Ordinal,
                FromUserDisplayName = x.FromUser.DisplayName,
                ToUserDisplayName = x.ToUser.DisplayName,
                FromUserName = x.FromUser.UserName,
                ToUserName = x.ToUser.UserName
            }).AsQueryable().OrderBy(s => s.Ordinal);

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            _logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Exchanges the Ordinal values of the two delegations named in the model, which reorders
        /// them in the list GetDelegations returns.
        /// </summary>
        public async System.Threading.Tasks.Task<ServiceResponse<bool>> SwapDelegation(SwapDelegationModel swapDelegationModel, bool isAdmin)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            List<MelriTro.DAL.OutOfOfficeDelegation> delegationIds = new List<MelriTro.DAL.OutOfOfficeDelegation>();
            if (isAdmin)
                delegationIds = _outOfOfficeDelegationRepository.Get(x => x.TenantId == finxContext.TenantId && (x.OutOfOfficeDelegationId == swapDelegationModel.Swap1 || x.OutOfOfficeDelegationId == swapDelegationModel.Swap2)).ToList();
            else
                delegationIds = _outOfOfficeDelegationRepository.Get(x => x.TenantId == finxContext.TenantId && (x.OutOfOfficeDelegationId == swapDelegationModel.Swap1 || x.OutOfOfficeDelegationId == swapDelegationModel.Swap2) && x.FromUserId == finxContext.LoggedInUserId).ToList();
            // Exactly two rows must match; if either id is unknown, outside the caller's scope, or
            // both ids are the same (so only one row matches), the call returns Conflict and
            // changes nothing.
            if (delegationIds.Count != 2)
            {
                _logger.LogError("Delegation Id(s) conflict");
                serviceResponse.AddError("DelegationID_Conflict", "DelegationID_Conflict");
                serviceResponse.ResponseStatus = ResponseStatus.Conflict;
                return serviceResponse;
            }
            string oldValues = string.Empty;
            // The old snapshot must be taken before the swap, because the entities below are
            // changed in place and would otherwise show the new ordinals.
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = GetOutOfOfficeDelegationModelValuesListValues(delegationIds);
            }
            // Classic swap through a temporary: with ordinals 2 and 5, the first row becomes 5 and
            // the second 2.
            long temp = delegationIds.First().Ordinal;
            delegationIds.First().Ordinal = delegationIds.Last().Ordinal;
            delegationIds.Last().Ordinal = temp;
            delegationIds.ForEach(x => this._outOfOfficeDelegationRepository.Update(x));

            await this._outOfOfficeDelegationRepository.SaveChangesAsync();

            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetOutOfOfficeDelegationModelValuesListValues(delegationIds);
                // A swap touches two rows, so the audit entry carries an empty Guid instead of a
                // single resource id.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.OutOfOfficeDelegation, default(Guid), oldValues, newValues, "OutOfOfficeDelegation Created", EnumActivity.Update);
            }
            serviceResponse.Result = true;
            _logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Each requested id must name a live delegation, meaning ACTIVE and not yet ended, within
        /// the caller's scope, or nothing is touched.
        /// </summary>
        public async System.Threading.Tasks.Task<ServiceResponse<OutOfOfficeDelegationModel>> DeleteDelegations(Guid[] OutOfOfficeDelegationIds, bool isAdmin)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<OutOfOfficeDelegationModel> serviceResponse = new ServiceResponse<OutOfOfficeDelegationModel>();
            List<Guid> OutOfOfficeDelegationIdsList = OutOfOfficeDelegationIds.ToList();
            int OutOfOfficeDelegationIdsListCount = OutOfOfficeDelegationIds.ToList().Count();
            IQueryable<MelriTro.DAL.OutOfOfficeDelegation> DelegationIDs;
            if (isAdmin)
                DelegationIDs = _outOfOfficeDelegationRepository.Get(x => x.TenantId == finxContext.TenantId && OutOfOfficeDelegationIds.Contains(x.OutOfOfficeDelegationId) && x.Status == (int)ExportDataStatus.ACTIVE && x.EndDate > DateTime.UtcNow);
            else
                DelegationIDs = _outOfOfficeDelegationRepository.Get(x => x.TenantId == finxContext.TenantId &&  x.FromUserId == finxContext.LoggedInUserId && OutOfOfficeDelegationIds.Contains(x.OutOfOfficeDelegationId) && x.Status == (int)ExportDataStatus.ACTIVE && x.EndDate > DateTime.UtcNow);
            int DelegationIDCount = DelegationIDs.ToList().Count();
            // A request count that differs from the match count returns Conflict with no error
            // entry; duplicate ids in the input also land here, since each row matches only once.
            if (OutOfOfficeDelegationIdsListCount != DelegationIDCount)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Conflict;
                _logger.LogError("Delegation Id(s) Does not Exist");
                return serviceResponse;

            }
            // Only reachable with an empty id array, because zero requested ids match zero rows
            // and pass the check above; that case returns NotFound.
            if (DelegationIDs.ToList().Count == 0)
            {
                _logger.LogError("Delegation Id(s) Does not Exist");
                serviceResponse.AddError("DelegationID_Does_Not_Exist", "DelegationID_Does_Not_Exist");
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }
            string oldValues = string.Empty;
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = GetOutOfOfficeDelegationModelValuesListValues(DelegationIDs.ToList());
            }
            // The query runs again here, so rows are re-read from the store rather than taken from
            // the lists built above.
            foreach (var oood in DelegationIDs)
            {
                // A delegation that has not started yet is removed outright, while one already
                // running is kept as history and cut short by setting its end to now.
                if (oood.StartDate > DateTime.UtcNow)
                {
                    _outOfOfficeDelegationRepository.Delete(oood);
                }
                else
                {
                    // Once EndDate is now, the row fails the EndDate filter above, so it can't be
                    // deleted again, and GetDelegations reports it as Expired.
                    oood.EndDate = DateTime.UtcNow;
                }
                oood.ModifiedBy = finxContext.LoggedInUserId.Value;
                oood.ModifiedDate = DateTime.UtcNow;

            }
            await _outOfOfficeDelegationRepository.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                // The new-values side is left empty, because the rows are either gone or ended.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.OutOfOfficeDelegation, default(Guid), oldValues, string.Empty, "OutOfOfficeDelegation Created", EnumActivity.Delete);
            }
            serviceResponse.ResponseStatus = ResponseStatus.OK;
            _logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Serializes the audited fields of one delegation into a JSON object for the audit trail.
        /// </summary>
        private string GetOutOfOfficeDelegationModelValues(MelriTro.DAL.OutOfOfficeDelegation delegation_Dal)
        {
            var oldValuejson = new
            {
                delegation_Dal.OutOfOfficeDelegationId,
                delegation_Dal.FromUserId,
                delegation_Dal.ToUserId,
                delegation_Dal.StartDate,
                delegation_Dal.EndDate,
                delegation_Dal.Type,
                delegation_Dal.Value,
                delegation_Dal.Ordinal,
                delegation_Dal.Status

            };
            return JsonConvert.SerializeObject(oldValuejson);

        }
        /// <summary>
        /// Serializes each delegation as its own JSON object and joins them with no separator or
        /// enclosing array, so two rows yield "{...}{...}" and an empty list yields an empty
        /// string.
        /// </summary>
        private string GetOutOfOfficeDelegationModelValuesListValues(List<MelriTro.DAL.OutOfOfficeDelegation> delegation_Dal)
        {
            var json = "";
            foreach(var dele in delegation_Dal)
            {
                var oldValuejson = new
                {
                    dele.OutOfOfficeDelegationId,
                    dele.FromUserId,
                    dele.ToUserId,
                    dele.StartDate,
                    dele.EndDate,
                    dele.Type,
                    dele.Value,
                    dele.Ordinal,
                    dele.Status
                };
                // String concatenation rebuilds the whole string on each pass, which is fine for
                // the short lists passed here, such as two rows from SwapDelegation.
                json += JsonConvert.SerializeObject(oldValuejson);
            }
            
            return json;
        }
    }

}
