/*
 * Wraps teamspace data access around the generic base repository, mixing LINQ over the shared
 * FinxDbContext with stored procedure calls made through Database.ExecuteSqlCommand and
 * Database.SqlQuery. GetByAccess builds a deferred query that runs only when enumerated. The
 * procedure calls run at once, and SqlQuery results map to model properties by column name.
 * Procedure parameters are bound by the names written in each EXEC text, so the order of the
 * SqlParameter arguments does not matter. MarkForDeletion only edits entities tracked by the
 * shared context, so its change reaches the database when that context is saved.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    /// <summary>
    ///  Methods handling TeamSpace related DB access    
    ///  Inherits base repository class with CRUD methods operating on TeamSpace table
    /// </summary>
    public class TeamSpaceRepository : Repositories.Repository<TeamSpace>, ITeamSpaceRepository
    {
        /// <summary>
        /// DI via base class
        /// </summary>
        /// <param name="finxDbContext">Entfx DB context</param>
        public TeamSpaceRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {

        }
        /// <summary>
        /// Get all the teamspaces where the given user have permission
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="UserId"></param>
        /// <param name="Mask"></param>
        /// <returns></returns>
        public IQueryable<TeamSpace> GetByAccess(Expression<Func<TeamSpace, bool>> condition, Guid UserId, long Mask)
        {
            // Starts from the repository's whole teamspace set. When condition is null, this
            // unfiltered set is returned and UserId and Mask are not applied at all.
            var collections = _dbSet.AsQueryable();
            if (condition != null)
            {

                // The inner join on SSID keeps a teamspace only when the user has a permission row
                // for it whose Mask equals the given value exactly. This is an equality test, not
                // a bit test, so a row with Mask 3 does not match a request for Mask 1. A
                // teamspace with two matching permission rows for the user appears twice.
                collections = _DbContext.TeamSpace.Where(condition).Join(_DbContext.UserPermissionMaskDetails.Where(x => x.UserId == UserId && x.Mask == Mask),
                    Teamspace => Teamspace.SSID,
                    UserPermissionMaskDetails => UserPermissionMaskDetails.SSID,
                    (Teamspace, UserPermissionMaskDetails) => Teamspace).AsQueryable();
            }

            // Nothing has been sent to the database yet, so callers can add further filters or
            // paging, and the whole query is translated to SQL when it is enumerated.
            return collections;
        }
        #region SP INTERACTS
        /// <summary>
        /// Call to create a team space
        /// THIS BASED ON PREVIOUSLY TEAMSPACE CREATION SP THAT IS CALLED FROM admin PORTAL
        /// TO call with Param currently from Boundary layer/TScontroller 
        /// </summary>
        /// <returns></returns>
        public bool CreateTeamspace(string Teamspacename, string Teamspacedesc, Guid UserId, Guid TenantId, string AdminUsers, string SystemPostDesignerUsers, string QueryDDAUsers, Dictionary<string, string> param, int teamSpaceLanguageId)
        {
            // THIS BASED ON PREVIOUSLY TEAMSPACE CREATION SP THAT IS CALLED FROM admin PORTAL
            _DbContext.Database.ExecuteSqlCommand("exec CreateTeamspace @Teamspacename,@Teamspacedesc,@UserId,@TenantId,@AdminUser,@SystemPostDesignerUser,@QueryDDAUser,@TransactionLibName,@TransactionLibDesc,@QueryLibName,@QueryLibDesc,@WorkflowPkgPath,@ProficiencyLevel,@ExcelLibName,@ExcelLibDesc,@ReferenceDataLibName,@ReferenceDataLibDesc,@FormsLibName,@FormsLibDesc,@DeveloperGrpName,@DeveloperGrpDesc,@ReviewerGrpName,@ReviewerGrpDesc,@RunnerGrpName,@RunnerGrpDesc,@DataReviewerGrpName,@DataReviewerGrpDesc,@SolutionAuthorGrpName,@SolutionAuthorGrpDesc,@LanguageId,@UserApp,@NoWeekdayMasterDataChangesPolicyName,@NoWeekdayMasterDataChangesPolicyDesc ,@MediumUsageinLateNightHoursPolicyName,@MediumUsageinLateNightHoursPolicyDesc,@LowUsagePolicyName,@LowUsagePolicyDesc,@LimitMaximumUpdatesPolicyName,@LimitMaximumUpdatesPolicyDesc,@HighUsagePolicyName,@HighUsagePolicyDesc,@AllowuseofTalberenonlyforJournalEntryPolicyName, @AllowuseofTalberenonlyforJournalEntryPolicyDesc,@NoMonthendFinancialPostingsPolicyName,@NoMonthendFinancialPostingsPolicyDesc,@MediumUsageinEarlyMorningHoursPolicyName,@MediumUsageinEarlyMorningHoursPolicyDesc,@DisallowuseofTalberenforSPROPolicyName,@DisallowuseofTalberenforSPROPolicyDesc,@ProductionTransactionPolicyName, @ProductionTransactionPolicyDesc,@NonProductionTransactionPolicyName,@NonProductionTransactionPolicyDesc, @ProductionQueryPolicyName, @ProductionQueryPolicyDesc, @NonProductionQueryPolicyName,@NonProductionQueryPolicyDesc",
             new SqlParameter("@Teamspacename", Teamspacename),
             new SqlParameter("@Teamspacedesc", Teamspacedesc),
             new SqlParameter("@UserId", UserId),
             new SqlParameter("@TenantId", TenantId),
             new SqlParameter("@AdminUser", AdminUsers),
             new SqlParameter("@SystemPostDesignerUser", SystemPostDesignerUsers),
             new SqlParameter("@QueryDDAUser", QueryDDAUsers),
             new SqlParameter("@TransactionLibName", param["TransactionLibName"]),
             new SqlParameter("@TransactionLibDesc", param["TransactionLibDesc"]),
             new SqlParameter("@QueryLibName", param["QueryLibName"]),
             new SqlParameter("@QueryLibDesc", param["QueryLibDesc"]),
             new SqlParameter("@WorkflowPkgPath", param["WorkflowPkgPath"]),
             new SqlParameter("@ProficiencyLevel", param["ProficiencyLevel"]),
             new SqlParameter("@ExcelLibName", param["ExcelLibName"]),
             new SqlParameter("@ExcelLibDesc", param["ExcelLibDesc"]),
             new SqlParameter("@ReferenceDataLibName", param["ReferenceDataLibName"]),
             new SqlParameter("@ReferenceDataLibDesc", param["ReferenceDataLibDesc"]),
             new SqlParameter("@FormsLibName", param["FormsLibName"]),
             new SqlParameter("@FormsLibDesc", param["FormsLibDesc"]),
             new SqlParameter("@DeveloperGrpName", param["DeveloperGrpName"]),
             new SqlParameter("@DeveloperGrpDesc", param["DeveloperGrpDesc"]),
             new SqlParameter("@ReviewerGrpName", param["ReviewerGrpName"]),
             new SqlParameter("@ReviewerGrpDesc", param["ReviewerGrpDesc"]),
             new SqlParameter("@RunnerGrpName", param["RunnerGrpName"]),
             new SqlParameter("@RunnerGrpDesc", param["RunnerGrpDesc"]),
             new SqlParameter("@DataReviewerGrpName", param["DataReviewerGrpName"]),
             new SqlParameter("@DataReviewerGrpDesc", param["DataReviewerGrpDesc"]),
             new SqlParameter("@SolutionAuthorGrpName", param["SolutionAuthorGrpName"]),
             new SqlParameter("@SolutionAuthorGrpDesc", param["SolutionAuthorGrpDesc"]),
             new SqlParameter("@LanguageId", teamSpaceLanguageId),
             new SqlParameter("@UserApp", 1),
            new SqlParameter("@NoWeekdayMasterDataChangesPolicyName", param["NoWeekdayMasterDataChangesPolicyName"]),
             new SqlParameter("@NoWeekdayMasterDataChangesPolicyDesc", param["NoWeekdayMasterDataChangesPolicyDesc"]),
             new SqlParameter("@MediumUsageinLateNightHoursPolicyName", param["MediumUsageinLateNightHoursPolicyName"]),
             new SqlParameter("@MediumUsageinLateNightHoursPolicyDesc", param["MediumUsageinLateNightHoursPolicyDesc"]),
             new SqlParameter("@LowUsagePolicyName", param["LowUsagePolicyName"]),
             new SqlParameter("@LowUsagePolicyDesc", param["LowUsagePolicyDesc"]),
             new SqlParameter("@LimitMaximumUpdatesPolicyName", param["LimitMaximumUpdatesPolicyName"]),
             new SqlParameter("@LimitMaximumUpdatesPolicyDesc", param["LimitMaximumUpdatesPolicyDesc"]),
             new SqlParameter("@HighUsagePolicyName", param["HighUsagePolicyName"]),
             new SqlParameter("@HighUsagePolicyDesc", param["HighUsagePolicyDesc"]),
             new SqlParameter("@AllowuseofTalberenonlyforJournalEntryPolicyName", param["AllowuseofTalberenonlyforJournalEntryPolicyName"]),
             new SqlParameter("@AllowuseofTalberenonlyforJournalEntryPolicyDesc", param["AllowuseofTalberenonlyforJournalEntryPolicyDesc"]),
             new SqlParameter("@NoMonthendFinancialPostingsPolicyName", param["NoMonthendFinancialPostingsPolicyName"]),
             new SqlParameter("@NoMonthendFinancialPostingsPolicyDesc", param["NoMonthendFinancialPostingsPolicyDesc"]),
             new SqlParameter("@MediumUsageinEarlyMorningHoursPolicyName", param["MediumUsageinEarlyMorningHoursPolicyName"]),
             new SqlParameter("@MediumUsageinEarlyMorningHoursPolicyDesc", param["MediumUsageinEarlyMorningHoursPolicyDesc"]),
             new SqlParameter("@DisallowuseofTalberenforSPROPolicyName", param["DisallowuseofTalberenforSPROPolicyName"]),
             new SqlParameter("@DisallowuseofTalberenforSPROPolicyDesc", param["DisallowuseofTalberenforSPROPolicyDesc"]),
             new SqlParameter("@ProductionTransactionPolicyName", param["ProductionTransactionPolicyName"]),
             new SqlParameter ("@ProductionTransactionPolicyDesc", param["ProductionTransactionPolicyDesc"]),
             new SqlParameter("@NonProductionTransactionPolicyName", param["NonProductionTransactionPolicyName"]),
             new SqlParameter("@NonProductionTransactionPolicyDesc", param["NonProductionTransactionPolicyDesc"]),
             new SqlParameter("@ProductionQueryPolicyName", param["ProductionQueryPolicyName"]),
             new SqlParameter ("@ProductionQueryPolicyDesc", param["ProductionQueryPolicyDesc"]),
             new SqlParameter("@NonProductionQueryPolicyName", param["NonProductionQueryPolicyName"]),
             new SqlParameter("@NonProductionQueryPolicyDesc",param["NonProductionQueryPolicyDesc"]));
            // Every dictionary lookup above runs before the command is sent, so a missing key
            // throws KeyNotFoundException and no procedure runs. @UserApp is always sent as 1. The
            // row count returned by ExecuteSqlCommand is discarded and true comes back whenever
            // the call completes, while database errors propagate as exceptions.
            return true;
        }
        /// <summary>
        /// call to update
        /// </summary>
        /// <returns></returns>
        public bool UpdateTeamspaceAdminUsers(Guid TeamspaceId, string adminUsers)
        {
            // Sends the teamspace id and the admin user string unchanged to the procedure, so
            // whatever format adminUsers uses is interpreted there, not here.
            _DbContext.Database.ExecuteSqlCommand("exec UpdateTeamspaceAdminUsers @TeamspaceId,@AdminUser", new SqlParameter("@TeamspaceId", TeamspaceId), new SqlParameter("@AdminUser", adminUsers));
            // The affected row count is ignored, so true comes back even if no teamspace matched;
            // only an exception signals failure.
            return true;
        }
        /// <summary>
        /// Runs the procedure for one user and buffers every returned row into a list, mapping each
        /// row to UserTeamspaces by matching column names to property names.
        /// </summary>
        public async Task<List<UserTeamspaces>> GetUsersTeamspace(Guid UserId)
        {
            return await this._DbContext.Database.SqlQuery<UserTeamspaces>("EXEC GetTeamspacesOfUser  @UserId", new SqlParameter("@UserId", UserId)).ToListAsync();
        }

        public async Task<List<TeamspaceAndgroupModel>> GetTeamspaceAndGroup(Guid TenantId)
        {
            // Same pattern scoped by tenant: all rows are loaded into memory, so the result size
            // is whatever the procedure returns for that tenant.
            return await this._DbContext.Database.SqlQuery<TeamspaceAndgroupModel>("EXEC GetAllTeamspacesAndGroups  @TenantID", new SqlParameter("@TenantID", TenantId)).ToListAsync();
        }


        #endregion
        /// <summary>
        /// Asks the procedure whether the objects in ids, of the kind given by ItemLevel, may be
        /// deleted. ids travels as a single string parameter, so any list format inside it is
        /// parsed by the procedure.
        /// </summary>
        public async Task<bool> ValidateDeleteItem(string ids, int ItemLevel)
        {
            // Small-integer output parameter that the procedure fills in; its value becomes the
            // method's answer.
            SqlParameter allowdelete = new SqlParameter
            {
                ParameterName = "CannotbeDeleted ",
                SqlDbType = System.Data.SqlDbType.SmallInt,
                Direction = System.Data.ParameterDirection.Output
            };
            // Output varchar with Size -1, which ADO.NET maps to varchar(max) so the procedure can
            // return text of any length.
            SqlParameter SqlLogs = new SqlParameter
            {
                ParameterName = "Logs  ",
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = -1,
                Direction = System.Data.ParameterDirection.Output
            };
            // Both output parameters are marked OUT in the EXEC text, because without that keyword
            // SQL Server does not copy their values back to the caller.
            var result = await _DbContext.Database.ExecuteSqlCommandAsync("exec CheckIfObjectCanBeDeleted  @ObjectId, @ObjectType,@CannotbeDeleted OUT,@Logs OUT", new SqlParameter("@ObjectId", ids), new SqlParameter("@ObjectType", ItemLevel), allowdelete, SqlLogs);
            // Output values exist only after the command completes, so this read must follow the
            // await. A nonzero value such as 1 yields true, and 0 yields false.
            return Convert.ToBoolean(allowdelete.Value);
        }

        /// <summary>
        /// Flags teamspaces for deletion by changing their state in memory rather than by calling a
        /// procedure.
        /// </summary>
        public async Task<bool> MarkForDeletion(List<Guid> TeamspceIDs)
        {
            // Contains is translated into a SQL IN list, so one query loads every requested
            // teamspace except those whose Type is 2. An empty id list loads nothing.
            List<TeamSpace> TeamSpcaes = await _DbContext.TeamSpace.Where(f => TeamspceIDs.Contains(f.TeamSpaceId) && f.Type != 2).ToListAsync();
            // Setting State to 2 only changes entities tracked by the shared context; nothing is
            // written until SaveChanges runs on that context.
            TeamSpcaes.ForEach(a => a.State = 2);
            // True is returned even when no teamspace matched or when the Type filter skipped all
            // of them.
            return true;
        }
    }
}
