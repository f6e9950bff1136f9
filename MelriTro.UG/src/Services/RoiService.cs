/*
 * Turns incoming transaction and query ROI log records into database rows and later pushes the
 * unsynced rows out through a Gibraltar Agent session. The two Add methods stamp each row with the
 * context's teamspace and tenant plus the tenant's CRM details, then save with IsLogSync false.
 * SyncLogsToConnect stores the tenant id in a field, starts a session whose Log_Initializing
 * handler reads that field, and runs SyncLMSLogs. SyncLMSLogs serializes each kind of fetched log
 * to one XML string, writes it to the session, then sets IsLogSync and saves.
 */
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.IRepositories;
using MelriTro.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Models.UG;
using Gibraltar.Agent;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Web.Configuration;

using MelriTro.Auth;
using Newtonsoft.Json;

namespace MelriTro.UG.Services
{
    public class RoiService : IRoiService
    {
        private readonly ILogger<RoiService> logger;
        private ITransactionRoiRepository transactionRoiRepository;
        private IQueryRoiRepository queryRoiRepository;
        /// <summary>
        /// Supplies TeamspaceId and TenantId for every saved row; both are read with .Value, so an
        /// empty one throws and the Add methods return Failed.
        /// </summary>
        private readonly FinxContext bradadorContext = null;
        public readonly ITenantRepository tenantRepository = null;
        /// <summary>
        /// Guid.Empty until SyncLogsToConnect sets it; Log_Initializing has no parameter for the
        /// tenant and reads it from here.
        /// </summary>
        private Guid TenantId = Guid.Empty;

        public RoiService(FinxContext bradadorContext, ILogger<RoiService> logger, ITenantRepository tenantRepository, ITransactionRoiRepository transactionRoiRepository, IQueryRoiRepository queryRoiRepository)
        {
            this.bradadorContext = bradadorContext;
            this.logger = logger;
            this.transactionRoiRepository = transactionRoiRepository;
            this.queryRoiRepository = queryRoiRepository;
            this.tenantRepository = tenantRepository;
        }

        /// <summary>
        /// Each log is queued with Add and one SaveChangesAsync runs after the loop, so an
        /// exception partway through means nothing from the batch is written. An empty list still
        /// saves and returns true. Any exception, including a null list, gives Result false and
        /// Failed, and the exception is not logged.
        /// </summary>
        public async Task<ServiceResponse<bool>> AddTransactionRoi(List<TransactionROILogs> transactionROILogs)
        {
            var serviceResponse = new ServiceResponse<bool>();

            try
            {
                foreach (var log in transactionROILogs)
                {
                    TransactionLogDAO transactionRoi = new TransactionLogDAO();
                    transactionRoi.Id = Guid.NewGuid();
                    transactionRoi.LogId = log.LogId;
                    transactionRoi.TxrTitle = log.ScriptName;
                    transactionRoi.DataFile = log.DataFile;
                    transactionRoi.ActivityDateTime = (DateTimeOffset)log.DateTimeofRun;
                    transactionRoi.SAPSystem = log.ErpServer;
                    transactionRoi.SAPUser = log.ErpUserName;
                    transactionRoi.SAPClient = log.ErpClient;
                    transactionRoi.RecordsUploaded = (long)log.TotalProcessedSuccess;
                    transactionRoi.RunErrors = (long)log.ErroredRuns;
                    transactionRoi.UploadTime = (DateTimeOffset)log.TimeToExecute;
                    transactionRoi.ReasonForRun = log.ReasonforRun;
                    transactionRoi.ManualUploadTime = log.TotalManualTime;
                    transactionRoi.ShuttleUploadTime = log.TotalTalberenTime;
                    transactionRoi.TimeSaved = log.TimeSavedPerRecord;
                    transactionRoi.TotalTimeSaved = log.TotalTimeSaved;
                    transactionRoi.RecordingMode = log.RecordingMode;
                    transactionRoi.SAPTCode = log.Tcode;
                    transactionRoi.RunfailReason = log.RunFailReason;
                    transactionRoi.RunTime = log.RunnerTime;
                    transactionRoi.ConnectUserName = log.LicenseUser;
                    transactionRoi.Source = log.RunType;
                    
                    transactionRoi.Product = log.ScriptType;
                    transactionRoi.ClientProduct = log.ClientProduct;
                    transactionRoi.ProductVersion = log.ProductVersion;
                    transactionRoi.License = log.License;
                    transactionRoi.CRMLicenseId = log.CRMLicenseId;
                    transactionRoi.ReferenceId = bradadorContext.TeamspaceId.Value;
                    transactionRoi.CustomerId = bradadorContext.TenantId.Value;
                    // The same tenant query runs once per log. If no tenant matches, tenant is
                    // null, the next line throws, and the whole batch ends as Failed.
                    var tenant = await tenantRepository.Get(x => x.TenantId == bradadorContext.TenantId.Value).FirstOrDefaultAsync();
                    transactionRoi.CRMCustomerId = tenant.CRMTenantId;
                    transactionRoi.CustomerName = tenant.CRMTenantName;
                    // False marks the row for SyncLMSLogs to pick up through GetAllUnsyncedLogs.
                    transactionRoi.IsLogSync = false;

                    transactionRoiRepository.Add(transactionRoi);
                }

                await transactionRoiRepository.SaveChangesAsync();

                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;

            }
            catch (Exception ex)
            {
                serviceResponse.Result = false;
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
            }
            return serviceResponse;
        }

        /// <summary>
        /// Follows the same pattern as AddTransactionRoi: queue every row, save once, and report
        /// any exception only through Result false and Failed.
        /// </summary>
        public async Task<ServiceResponse<bool>> AddQueryRoi(List<QueryROILogs> queryROILogs)
        {
            var serviceResponse = new ServiceResponse<bool>();

            try
            {
                foreach (var log in queryROILogs)
                {
                    QueryLogDAO queryRoi = new QueryLogDAO();
                    queryRoi.Id = Guid.NewGuid();
                    queryRoi.LogId = log.LogId;
                    queryRoi.QueryFileName = log.ScriptName;
                    queryRoi.ResultFileName = log.DataFile;
                    queryRoi.DateTimeOfRun = (DateTimeOffset)log.DateTimeofRun;
                    queryRoi.SAPSystem = log.ErpServer;
                    queryRoi.UserName = log.ErpUserName;
                    queryRoi.Client = log.ErpClient;
                    queryRoi.NumberOfRecords = (long)log.TotalProcessedSuccess;
                    // Stored as text from ToString, so the format follows the source type and the
                    // current culture rather than a fixed layout.
                    queryRoi.TimeToExecute = (log.TimeToExecute.ToString());
                    queryRoi.ReasonForRun = log.ReasonforRun;
                    queryRoi.TablesUsed = log.TablesUsed;
                    queryRoi.OutputFields = log.OutputFields;
                    queryRoi.SelectionFields = log.SelectedFields;
                    queryRoi.ConnectUserName = log.LicenseUser;
                    queryRoi.Source = log.RunType;
                    queryRoi.Product = log.ScriptType;
                    queryRoi.ClientProduct = log.ClientProduct;
                    queryRoi.ProductVersion = log.ProductVersion;
                    queryRoi.License = log.License;
                    queryRoi.CRMLicenseId = log.CRMLicenseId;
                    queryRoi.ReferenceId = bradadorContext.TeamspaceId.Value;
                    queryRoi.CustomerId = bradadorContext.TenantId.Value;
                    // Looked up per log, as in AddTransactionRoi. A missing tenant makes the
                    // following line throw, and nothing from the batch is saved.
                    var tenant = await tenantRepository.Get(x => x.TenantId == bradadorContext.TenantId.Value).FirstOrDefaultAsync();
                    queryRoi.CRMCustomerId = tenant.CRMTenantId;
                    queryRoi.CustomerName = tenant.CRMTenantName;
                    queryRoi.IsLogSync = false;
                    queryRoiRepository.Add(queryRoi);
                }

                await queryRoiRepository.SaveChangesAsync();

                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;

            }
            catch (Exception ex)
            {
                serviceResponse.Result = false;
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
            }
            return serviceResponse;
        }

        public async Task<ServiceResponse<bool>> SyncLogsToConnect(Guid TenantId)
        {
            // An empty id means "use the caller's tenant", so a context tenant must exist in that
            // case or .Value throws before the try block.
            if (TenantId == Guid.Empty) TenantId = bradadorContext.TenantId.Value;

            // Must be set before StartSession, because starting the session raises
            // Log_Initializing, which reads this field for the customer name.
            this.TenantId = TenantId;

            // Note we don't check for bradadorContext.UserPermissions.Id.Value because this is an
            // application level request

            var serviceResponse = new ServiceResponse<bool>();
            // The handler is attached before StartSession so the session configuration gets the
            // CustomerName property.
            Log.Initializing += Log_Initializing;
            Log.StartSession();
            Log.SendSessionsOnExit = true;

            try
            {
                logger.LogDebug("SyncLMSLogs called..");
                // Exceptions from the sync, including failed saves, are logged and swallowed here.
                // The response below is still true and Ok.
                this.SyncLMSLogs(TenantId);
            }
            catch (Exception ex)
            {
                logger.LogError("Error occurred while performing SettingUsersToUpdate.", ex);
            }

            // Sends the session data before EndSession closes it.
            Log.SendSessions(SessionCriteria.NewSessions | SessionCriteria.AllSessions);
            Log.EndSession();

            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            // Return the response to the caller

            return serviceResponse;
        }

        /// <summary>
        /// To sync unsynced logs to the external lms connect.
        /// </summary>
        private void SyncLMSLogs(Guid TenantId)
        {
            // append the extra details to be log to gibraltar db
            if (Log.SessionSummary.Properties.Count == 0 || !Log.SessionSummary.Properties.ContainsKey("CustomerName"))
            {
                // The check stops a second CustomerName entry from being added when the summary
                // already has one, for example from the initializer's configuration.
                Log.SessionSummary.Properties.Add("CustomerName", this.GetLMSCustomerName(TenantId));
            }

            //Get transaction logs
            logger.LogDebug("Fetching Transaction Logs.");
            // Both lists are fetched before either is marked, so each list reflects the unsynced
            // rows present at the start.
            List<TransactionLogDAO> transactionLogs = transactionRoiRepository.GetAllUnsyncedLogs();

            //Get query logs
            logger.LogDebug("Fetching Query Logs.");
            List<QueryLogDAO> queryLogs = queryRoiRepository.GetAllUnsyncedLogs();

            // An empty or null list sends no entry and skips the save.
            if (transactionLogs != null && transactionLogs.Count() > 0)
            {
                // Serializing data for external LMS logging.
                logger.LogDebug("Serializing Transacation logs.");
                // Serializes the whole list as one XML document, so one session entry carries
                // every fetched transaction row.
                string serializedTxrData = this.SerializeAsXml<List<TransactionLogDAO>>(transactionLogs);
                logger.LogDebug("Packaging Transaction logs.");
                // The full XML is also written to the regular logger at information level.
                logger.LogInformation(serializedTxrData);
                // The whole list goes out as one entry under the TalberenLMSLogSync category, with
                // the caption naming the record kind.
                Log.Information("TalberenLMSLogSync", "TransactionLogs", serializedTxrData);

                //Mark unsynced txr logs as synced
                logger.LogDebug("Update Txr logs sync date.");
                foreach (var item in transactionLogs)
                {
                    // Flags are set only after the entry is written. If the save below fails, the
                    // rows stay unsynced and are sent again on the next run.
                    item.IsLogSync = true;
                }

                // Blocks on the async save because this method is synchronous. A failure here is
                // thrown to SyncLogsToConnect, and the query logs below are then not processed.
                transactionRoiRepository.SaveChangesAsync().GetAwaiter().GetResult();
            }

            if (queryLogs != null && queryLogs.Count() > 0)
            {
                // Serializing data for external LMS logging.
                logger.LogDebug("Serializing Query logs.");
                string serializedQsqData = this.SerializeAsXml<List<QueryLogDAO>>(queryLogs);
                logger.LogDebug("Packaging Query logs.");
                logger.LogInformation(serializedQsqData);
                // Same category as the transaction entry; only the caption distinguishes query
                // logs.
                Log.Information("TalberenLMSLogSync", "QueryLogs", serializedQsqData);

                //Mark unsynced qsq logs as synced
                logger.LogDebug("Update Qsq logs sync date.");
                foreach (var item in queryLogs)
                {
                    item.IsLogSync = true;
                }

                // As with the transaction logs, a failed save leaves these rows unsynced for the
                // next run.
                queryRoiRepository.SaveChangesAsync().GetAwaiter().GetResult();
            }
        }

        //Handle an event to initialize the logger
        void Log_Initializing(object sender, LogInitializingEventArgs e)
        {
            // Raised by the agent during StartSession, so it depends on the TenantId field already
            // being set.
            logger.LogDebug("Log Initialializing.");
            string customerName = this.GetLMSCustomerName(TenantId);
            logger.LogDebug(string.Format("Customer Name - {0}", customerName));
            // Adds CustomerName to the session configuration; an empty string is added when the
            // tenant lookup fails.
            e.Configuration.Properties.Add("CustomerName", customerName);

            //Validates the current configuration
            e.Configuration.Server.Validate();
            logger.LogDebug("End Log Initialializing.");
        }

        /// <summary> 
        /// This method will help to serialize any type of object and return the same in the form of xml 
        /// </summary> 
        private string SerializeAsXml<T>(T objectToSerialize)
        {
            // A null input skips serialization and returns this empty string.
            string xml = string.Empty;
            MemoryStream xmlStream = null;

            if (objectToSerialize != null)
            {
                try
                {
                    // Serializes the declared type T, so the list's element type must be
                    // serializable by XmlSerializer.
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

                    using (xmlStream = new MemoryStream())
                    {
                        serializer.Serialize(xmlStream, objectToSerialize);
                        // Rewinds the stream after writing so the reader starts from the first
                        // byte of the XML.
                        xmlStream.Seek(0, SeekOrigin.Begin);

                        using (StreamReader reader = new StreamReader(xmlStream))
                        {
                            xml = reader.ReadToEnd();
                        }
                    }
                }
                finally
                {
                    if (xmlStream != null)
                    {
                        xmlStream.Dispose();
                    }
                }
            }

            return xml;
        }

        //Get the tenant's name.
        private string GetLMSCustomerName(Guid TenantId)
        {
            // Returns an empty string when no tenant matches or the lookup throws. Uses
            // tenant.Name, while the Add methods store CRMTenantName.
            string customerName = string.Empty;
            try
            {
                // Blocks on the async query with .Result because callers, including the event
                // handler, are synchronous.
                var tenant = tenantRepository.Get(x => x.TenantId == TenantId).FirstOrDefaultAsync().Result;
                customerName = tenant.Name;
            }
            catch
            {
                logger.LogError("Error in getting tenant name");
            }
            return customerName;
        }

    }
}
