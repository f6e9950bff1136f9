/*
 * Creates a tenant with two stored procedure calls inside one managed transaction. The first
 * creates the master mail templates from a table-valued parameter; the second calls CreateTenant
 * with the settings carried by CreateTenantParamDal. On success it returns the tenant id the
 * caller supplied. On failure it rolls back when OwnTransaction is set, logs the error and
 * rethrows it. Entry and successful exit are logged at debug level.
 */
using MelriTro.DAL.Repositories;
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using Microsoft.Extensions.Logging;

namespace MelriTro.DAL
{
    /// <summary>
    /// TenantRepository
    /// </summary>
    public class TenantRepository : Repository<Tenant>, ITenantRepository
    {
        /// <summary>
        /// Injected logger, used for debug tracing and for logging the exception before it is
        /// rethrown.
        /// </summary>
        private readonly ILogger<TenantRepository> Logger;
        /// <summary>
        /// This constructor Instantiates a new instance of TenantRepository
        /// </summary>
        /// <param name="finxDbContext">Database Context</param>
        public TenantRepository(FinxDbContext finxDbContext,
                                ILogger<TenantRepository> Logger) : base(finxDbContext)
        {
            this.Logger = Logger;
        }

        /// <summary>
        /// Create Tenant Async
        /// </summary>
        /// <param name="TenantParam">Tenant parameters</param>
        /// <returns>Id of the created tenant</returns>
        public async Task<Guid> CreateTenantAsync(DataTable MasterEmailTemplateConfigdt, CreateTenantParamDal TenantParam)
        {
            Logger.LogDebug("Entering CreateTenantAsync");
            // Stays Guid.Empty unless both procedures finish without throwing.
            Guid resultValue = Guid.Empty;

            // Table-valued parameter: the DataTable's columns must match the SQL Server table type
            // dbo.EmailTemplateConfiguration in order and type, or the call fails.
            SqlParameter param = new SqlParameter();
            param.SqlDbType = SqlDbType.Structured;
            param.TypeName = "dbo.EmailTemplateConfiguration";
            param.ParameterName = "@MasterEmailTemplateConfig";
            param.Value = MasterEmailTemplateConfigdt;


            // The using block disposes the transaction manager on every path, including the
            // rethrow below.
            using (IFinxDBTransactionManager dbTransaction = this.BeginTransManaged())
            {
                // Both calls run inside try, so the transaction is settled and the error logged
                // before it propagates.
                try
                {
                    // Templates are created before the tenant and inside the same transaction, so
                    // when this call owns it, a failure in CreateTenant also undoes them.
                    int DefaultMasterMailTemplateResult = await context.Database.ExecuteSqlCommandAsync(
                                          @"exec CreateDefaultMasterMailTemplates @MasterEmailTemplateConfig",
                                          param);

                    // Arguments reach the procedure by their position in this text and get their
                    // values by parameter name, so adding a setting means editing both lists in
                    // step. A property left null gives a null Value, which ADO.NET does not send,
                    // so the procedure then needs a default for that parameter. @TenantCreatedBy
                    // gets LoggedinUser, and @serverDateTime gets the UTC time of the call.
                    int result = await context.Database.ExecuteSqlCommandAsync(
                            @"exec CreateTenant @AppPoolUserUserName,@SystemAdminFirstName,@SystemAdminLastName,
                            @SystemAdminUserName,@SystemAdminEmail,@SystemAdminDisplayName,@Dept_HumanResource,
                            @Dept_Administration,@Dept_FinanceAndLegal,@Dept_BusinessAnalyst,@Title_MarketingManager,@Title_Projectmanager,
                            @Title_WebDeveloper,@Title_Assistant,@TenantAdminAppName,@TenantAdminAppDiscription,
                            @LanguageId,@TenantCreatedBy,@ReferenceDataAppName,
                            @ReferenceDataAppDescription,@ReferenceDataLibName,@ReferenceDataLibDesc,@DeveloperGrpName,
                            @DeveloperGrpDesc,@ReviewerGrpName,@ReviewerGrpDesc,@RunnerGrpName,@RunnerGrpDesc,@DataReviewerGrpName,@DataReviewerGrpDesc,
                            @SolutionAuthorGrpName,@SolutionAuthorGrpDesc,@TenantId,@IdpUrl,@IdpTenantId,@IdpIssuerId,@Cert,
                            @HelpLinkName, @SupportLinkName,@PrivacyLinkName,@EULALinkName,@CommunityLinkName,@LicenseModeLinkName,
                            @FoundationVersionLinkName,@WorkerVersionLinkName, @serverDateTime",
                          new SqlParameter("@AppPoolUserUserName", TenantParam.AppPoolUserUserName),
                          new SqlParameter("@SystemAdminFirstName", TenantParam.SystemAdminFirstName),
                          new SqlParameter("@SystemAdminLastName", TenantParam.SystemAdminLastName),
                          new SqlParameter("@SystemAdminUserName", TenantParam.SystemAdminUserName),
                          new SqlParameter("@SystemAdminEmail", TenantParam.SystemAdminEmail),
                          new SqlParameter("@SystemAdminDisplayName", TenantParam.SystemAdminDisplayName),
                          new SqlParameter("@Dept_HumanResource", TenantParam.Dept_HumanResource),
                          new SqlParameter("@Dept_Administration", TenantParam.Dept_Administration),
                          new SqlParameter("@Dept_FinanceAndLegal", TenantParam.Dept_FinanceAndLegal),
                          new SqlParameter("@Dept_BusinessAnalyst", TenantParam.Dept_BusinessAnalyst),
                          new SqlParameter("@Title_MarketingManager", TenantParam.Title_MarketingManager),
                          new SqlParameter("@Title_Projectmanager", TenantParam.Title_Projectmanager),
                          new SqlParameter("@Title_WebDeveloper", TenantParam.Title_WebDeveloper),
                          new SqlParameter("@Title_Assistant", TenantParam.Title_Assistant),
                          new SqlParameter("@TenantAdminAppName", TenantParam.TenantAdminAppName),
                          new SqlParameter("@TenantAdminAppDiscription", TenantParam.TenantAdminAppDiscription),
                          new SqlParameter("@LanguageId", TenantParam.LanguageId),
                          new SqlParameter("@TenantCreatedBy", TenantParam.LoggedinUser),
                          new SqlParameter("@ReferenceDataAppName", TenantParam.ReferenceDataAppName),
                          new SqlParameter("@ReferenceDataAppDescription", TenantParam.ReferenceDataAppDescription),
                          new SqlParameter("@ReferenceDataLibName", TenantParam.ReferenceDataLibName),
                          new SqlParameter("@ReferenceDataLibDesc", TenantParam.ReferenceDataLibDesc),
                          new SqlParameter("@DeveloperGrpName", TenantParam.DeveloperGrpName),
                          new SqlParameter("@DeveloperGrpDesc", TenantParam.DeveloperGrpDesc),
                          new SqlParameter("@ReviewerGrpName", TenantParam.ReviewerGrpName),
                          new SqlParameter("@ReviewerGrpDesc", TenantParam.ReviewerGrpDesc),
                          new SqlParameter("@RunnerGrpName", TenantParam.RunnerGrpName),
                          new SqlParameter("@RunnerGrpDesc", TenantParam.RunnerGrpDesc),
                          new SqlParameter("@DataReviewerGrpName", TenantParam.DataReviewerGrpName),
                          new SqlParameter("@DataReviewerGrpDesc", TenantParam.DataReviewerGrpDesc),
                          new SqlParameter("@SolutionAuthorGrpName", TenantParam.SolutionAuthorGrpName),
                          new SqlParameter("@SolutionAuthorGrpDesc", TenantParam.SolutionAuthorGrpDesc),
                          new SqlParameter("@TenantId", TenantParam.TenantId),
                          new SqlParameter("@IdpUrl", TenantParam.IdpUrl),
                          new SqlParameter("@IdpTenantId", TenantParam.IdpTenantId),
                          new SqlParameter("@IdpIssuerId", TenantParam.IdpIssuerId),
                          new SqlParameter("@Cert", TenantParam.Cert),
                          new SqlParameter("@HelpLinkName", TenantParam.HelpLinkName),
                          new SqlParameter("@SupportLinkName", TenantParam.SupportLinkName),
                          new SqlParameter("@PrivacyLinkName", TenantParam.PrivacyLinkName),
                          new SqlParameter("@EULALinkName", TenantParam.EULALinkName),
                          new SqlParameter("@CommunityLinkName", TenantParam.CommunityLinkName),
                          new SqlParameter("@LicenseModeLinkName", TenantParam.LicenseModeLinkName),
                          new SqlParameter("@FoundationVersionLinkName", TenantParam.FoundationVersionLinkName),
                          new SqlParameter("@WorkerVersionLinkName", TenantParam.WorkerVersionLinkName),
                          new SqlParameter("@serverDateTime", DateTime.UtcNow)
                        );
                    // Commits only when OwnTransaction is true; otherwise nothing is committed
                    // here.
                    if (dbTransaction.OwnTransaction)
                        dbTransaction.CommitTran();
                    // The id returned is the one the caller passed in, not one read back from the
                    // procedure.
                    resultValue = TenantParam.TenantId;
                }
                catch (Exception ex)
                {
                    // Rollback likewise happens only when OwnTransaction is true.
                    if (dbTransaction.OwnTransaction)
                        dbTransaction.RollbackTran();

                    // Logs the full exception with its message; the bare throw then rethrows it
                    // with its original stack trace.
                    Logger.LogError(ex, ex.Message);
                    throw;
                }
            }
            // Reached only on success, since the catch always rethrows.
            Logger.LogDebug("Exiting CreateTenantAsync");

            // A non-empty id is returned as it is; Guid.Empty comes back as Guid.Empty.
            if (resultValue != null && resultValue != Guid.Empty)
            {
                return resultValue;
            }
            else
            {
                return Guid.Empty;
            }

        }

    }
}
