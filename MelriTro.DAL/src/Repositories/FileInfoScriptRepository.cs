/*
 * Reads and deletes solution script records through an Entity Framework 6 context, and builds
 * T-SQL text for reference data stored as JSON. Removals and state changes are only marked on the
 * context, and no method in this class calls SaveChanges, so they take effect when the caller
 * saves. The script and data-template readers run stored procedures on the context's own
 * connection. They join its current transaction when one is running; otherwise they open and close
 * the connection themselves, and they consume the result sets strictly in the order they arrive.
 * The other reads compose LINQ queries that stay deferred unless the method materializes them. The
 * reference-data methods turn each property of a JObject into a typed column read from the JSON
 * Data column through CROSS APPLY OPENJSON, either returned as a select statement or run as a
 * drop-and-create of a view.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Common;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// Repository Implementation for FR_FileInfo_ScriptFiles entity
    /// </summary>
    public class FileInfoScriptRepository : Repository<FR_FileInfo_ScriptFiles>, IFileInfoScriptRepository
    {
        /// <summary>
        /// Written to only by GetDataTemplateById and GetSolutionsByLibraryId; the other methods
        /// log nothing.
        /// </summary>
        readonly ILogger<FileInfoScriptRepository> Logger;
        /// <summary>
        /// The context is handed to the base repository, and the methods below reach it through the
        /// inherited context member, so they share one change tracker, one connection and whatever
        /// transaction is running on it.
        /// </summary>
        public FileInfoScriptRepository(FinxDbContext finxDbContext, ILogger<FileInfoScriptRepository> Logger)
            : base(finxDbContext)
        {
            this.Logger = Logger;
        }

        /// <summary>
        /// Marks a script file record and its dependants for deletion: the blob of each related
        /// ScriptFiles row, then those rows, then the record itself. It needs entity.ScriptFiles
        /// loaded, because the blobs are reached only through that collection. Nothing is written
        /// until the context is saved, and the result is true regardless of how many rows were
        /// marked.
        /// </summary>
        public bool DeleteCascading(FR_FileInfo_ScriptFiles entity)
        {
            //remove blob file first
            context.FR_FileBlob_ScriptFiles.RemoveRange(entity.ScriptFiles.Select(x => x.FR_FileBlob_ScriptFiles));
            context.FR_MetaInfo_ScriptFiles.RemoveRange(entity.ScriptFiles);

            // now remove FR_FileInfo_ScriptFiles
            context.FR_FileInfo_ScriptFiles.Remove(entity);
            return true;
        }

        /// <summary>
        /// Deletes by condition in stages. It first collects the ScriptId of every matching
        /// file-info row, then marks the metadata and schema-column rows of those scripts, and
        /// finally marks the matching file-info rows themselves. The version argument narrows only
        /// the dependant rows: with version 3, only metadata and columns whose Version is 3 go, yet
        /// every file-info row matching the condition is still removed.
        /// </summary>
        public async Task<bool> DeleteAsync(short version, Expression<Func<FR_FileInfo_ScriptFiles, bool>> condition)
        {
            // The ids are materialized first so that the later Contains calls are sent as a list
            // of constant values; an empty list makes both dependant removals match nothing.
            var fileIds = await context.FR_FileInfo_ScriptFiles.Where(condition).Select(x => x.ScriptId).ToListAsync();
            //remove metainfo and meta data columns
            if (version != -1)//soft version delete
            {
                // Only rows whose Version equals the argument are affected, so other versions of
                // the same scripts keep their metadata and schema columns.
                context.FR_MetaInfo_ScriptFiles.RemoveRange(context.FR_MetaInfo_ScriptFiles.Where(x => fileIds.Contains(x.ScriptId) && x.Version == version));
                context.DataStoreSchemaColumns.RemoveRange(context.DataStoreSchemaColumns.Where(x => fileIds.Contains(x.ScriptId) && x.Version == version));
            }
            else
            {
                // A version of -1 takes every version: all metadata and schema columns of the
                // matched scripts are marked.
                context.FR_MetaInfo_ScriptFiles.RemoveRange(context.FR_MetaInfo_ScriptFiles.Where(x => fileIds.Contains(x.ScriptId)));
                context.DataStoreSchemaColumns.RemoveRange(context.DataStoreSchemaColumns.Where(x => fileIds.Contains(x.ScriptId)));
            }
            //now remove file info
            context.FR_FileInfo_ScriptFiles.RemoveRange(context.FR_FileInfo_ScriptFiles.Where(condition));

            // The result is true whatever was matched, including when the condition matched no
            // row.
            return true;
        }

        /// <summary>
        /// Returns the repository's own context instance, so anything a caller does with it shares
        /// this repository's pending changes, connection and current transaction.
        /// </summary>
        public FinxDbContext GetFinxDbContext()
        {
            return context;
        }
        /// <summary>
        /// This method is for External Repository services, this is NOT a test method
        /// method to get script by using Id of script
        /// </summary>
        /// <param name="tenantId">Id of the tenant</param>
        /// <param name="teamspaceId">Id of the team space</param>
        /// <param name="scriptId">Id of the script</param>
        /// <returns>return script entity</returns>

        public ScriptProjectionEnt GetScriptById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId, string BlobType = "Rfq")
        {
            // Stays null unless the first result set contains at least one row.
            ScriptProjectionEnt ScriptProjectionEnt = null;
            // The command is built on the context's own connection, not a new one, which is what
            // lets it join the context's transaction just below.
            DbCommand cmd = context.Database.Connection.CreateCommand();

            // SqlClient refuses to run a command on a connection that has an open transaction
            // unless the command carries that transaction, so the EF transaction's underlying
            // DbTransaction is attached.
            if (IsTransactionRunning())
                cmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            // Called as a stored procedure with the four Guid inputs added below; for a stored
            // procedure command the parameter names have to match the ones the procedure declares.
            cmd.CommandText = "[GetScriptById]";
            cmd.CommandType = CommandType.StoredProcedure;

            // Each input is typed DbType.Guid with direction Input; the order of the four blocks
            // does not matter, since they are bound by name.
            DbParameter tenantIdParam = cmd.CreateParameter();
            tenantIdParam.ParameterName = "@tenantId";

            tenantIdParam.DbType = DbType.Guid;
            tenantIdParam.Direction = ParameterDirection.Input;
            tenantIdParam.Value = tenantId;
            cmd.Parameters.Add(tenantIdParam);


            DbParameter teamspaceIdParam = cmd.CreateParameter();
            teamspaceIdParam.ParameterName = "@teamspaceId";
            teamspaceIdParam.DbType = DbType.Guid;
            teamspaceIdParam.Direction = ParameterDirection.Input;
            teamspaceIdParam.Value = teamspaceId;
            cmd.Parameters.Add(teamspaceIdParam);

            DbParameter S = cmd.CreateParameter();
            S.ParameterName = "@StoreId";
            S.DbType = DbType.Guid;
            S.Direction = ParameterDirection.Input;
            S.Value = StoreId;
            cmd.Parameters.Add(S);

            DbParameter scriptIdParam = cmd.CreateParameter();
            scriptIdParam.ParameterName = "@scriptId";
            scriptIdParam.DbType = DbType.Guid;
            scriptIdParam.Direction = ParameterDirection.Input;
            scriptIdParam.Value = scriptId;
            cmd.Parameters.Add(scriptIdParam);


            try
            {

                // Inside a transaction the connection is left exactly as it is; otherwise it is
                // opened only if it is not open already, and closed again once reading is done.
                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Open)
                    context.Database.Connection.Open();

                // Five result sets are read strictly in sequence: file info, raw metadata with
                // blob content, data templates, supporting documents and input files. Each
                // NextResult discards whatever rows of the current set are left.
                DbDataReader reader = cmd.ExecuteReader();
                // Translate maps each column onto the property of the same name, and ToList reads
                // the whole set before the reader is moved on.
                var x = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptFileInfoEnt>(reader).ToList();

                //MANDATORY YOU MUST READ IN SAME ORDER AS THE SELECT QUERY
                reader.NextResult();
                var scriptInfo = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptMetaInfoEntRaw>(reader).ToList();

                reader.NextResult();
                var Data_Templates = ((IObjectContextAdapter)context).ObjectContext.Translate<DataTemplateListItemWithFileEnt>(reader).ToList();
                reader.NextResult();
                var SupportingDocuments = ((IObjectContextAdapter)context).ObjectContext.Translate<SupportingDocumentEnt>(reader).ToList();
                reader.NextResult();
                var InputFiles = ((IObjectContextAdapter)context).ObjectContext.Translate<InputFileEnt>(reader).ToList();
                // The reader is closed before the connection and before any mapping work, so the
                // connection is released as soon as all sets are read.
                reader.Close();

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();

                // The first file-info row supplies the settings copied into each data template
                // below; it is null when the first set is empty.
                var scriptInfo1 = x.FirstOrDefault();
                if (Data_Templates != null)
                {
                    foreach (DataTemplateListItemWithFileEnt DT in Data_Templates)
                    {
                        if (DT != null)
                        {
                            // Each template gets a fresh ScriptFileListItemEnt holding six
                            // settings copied from the first file-info row, so templates in the
                            // third set require at least one row in the first.
                            DT.ScriptInfo = new ScriptFileListItemEnt();
                            DT.ScriptInfo.Autorun = scriptInfo1.Autorun;
                            DT.ScriptInfo.SapSystemID = scriptInfo1.SapSystemID;
                            DT.ScriptInfo.SapConnectionName = scriptInfo1.SapConnectionName;
                            DT.ScriptInfo.SapClient = scriptInfo1.SapClient;
                            DT.ScriptInfo.DataReviewProcess = scriptInfo1.DataReviewProcess;
                            DT.ScriptInfo.SystemPost = scriptInfo1.SystemPost;
                        }

                    }
                }

                // Starts as an empty ScriptBlobEnt, but each branch below replaces it, so it ends
                // as the chosen row's content and blob id, or as null when no row qualifies.
                var ScriptFileBlob = new ScriptBlobEnt();
                // For ScriptType 2 the blob is picked among the ScriptOrder 1 rows by BlobType.
                // "Query" selects BlobType 0; any other argument, including the default "Rfq",
                // selects BlobType 1, and since the comparison is case-sensitive, "query" also
                // selects 1. For other script types, or with no file-info row, the single
                // ScriptOrder 1 row is taken whatever its BlobType. SingleOrDefault throws when
                // two rows qualify, for example rows of BlobType 0 and 1 on a script whose type is
                // not 2.
                if (scriptInfo1 != null && scriptInfo1.ScriptType == 2)
                {

                    // Plain string equality is ordinal and case-sensitive, so only the exact text
                    // "Query" reaches this branch.
                    if (BlobType == "Query")
                    {
                        ScriptFileBlob = scriptInfo.Where(y => y.ScriptOrder == 1 && y.BlobType == 0).Select(i => new ScriptBlobEnt { FileContent = i.FileContent, Id = i.BlobFileId })
                                               .SingleOrDefault();
                    }
                    else
                    {
                        ScriptFileBlob = scriptInfo.Where(y => y.ScriptOrder == 1 && y.BlobType == 1).Select(i => new ScriptBlobEnt { FileContent = i.FileContent, Id = i.BlobFileId })
                                                .SingleOrDefault();
                    }
                }
                else
                    ScriptFileBlob = scriptInfo.Where(y => y.ScriptOrder == 1).Select(i => new ScriptBlobEnt { FileContent = i.FileContent, Id = i.BlobFileId }).SingleOrDefault();//for job files

                // Every raw metadata row becomes a ScriptMetaInfoEnt without FileContent or
                // BlobFileId, so blob content reaches the caller only through ScriptFileBlob;
                // unlike the other readers, BlobType is carried over here.
                var ScriptFiles = scriptInfo.Select(i => new ScriptMetaInfoEnt
                {
                    FileId = i.FileId,
                    State = i.State,
                    Title = i.Title,
                    SAPObject = i.SAPObject,
                    ClientData = i.ClientData,
                    DataSource = i.DataSource,
                    RecordingMode = i.RecordingMode,
                    ParentFileId = i.ParentFileId,
                    ScriptOrder = i.ScriptOrder,
                    BlobType = i.BlobType
                }).ToList();

                // When the first set is empty the method returns null, even if the other sets held
                // rows.
                if (x != null && x.Count > 0)
                {
                    ScriptProjectionEnt = new ScriptProjectionEnt();
                    ScriptProjectionEnt.ScriptInfo = x;
                    ScriptProjectionEnt.Data_Templates = Data_Templates;
                    ScriptProjectionEnt.ScriptFileBlob = ScriptFileBlob;
                    ScriptProjectionEnt.ScriptFiles = ScriptFiles;
                    ScriptProjectionEnt.SupportingFiles = SupportingDocuments;
                    ScriptProjectionEnt.InputFiles = InputFiles;
                }

                return ScriptProjectionEnt;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message; the
                // original exception type is not kept, and the exception is not attached as an
                // inner exception.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on every exit, including after the early close above; the state check skips
                // a connection that is already closed, and still releases it when reading failed
                // part way.
                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();
            }
        }

        /// <summary>
        /// Calls the same procedure with the same four inputs as GetScriptById and reads all five
        /// result sets in the same order. The projection it returns carries only the file-info rows
        /// and the per-file metadata, and its other properties are left at their defaults. Here the
        /// third set is mapped to DataTemplateEnt.
        /// </summary>
        public ScriptProjectionEnt GetScriptWithInfoOnly(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId)
        {
            ScriptProjectionEnt ScriptProjectionEnt = null;
            DbCommand cmd = context.Database.Connection.CreateCommand();

            if (IsTransactionRunning())
                cmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            cmd.CommandText = "[GetScriptById]";
            cmd.CommandType = CommandType.StoredProcedure;

            // The parameters are identical to GetScriptById's: tenant, teamspace, store and
            // script, all Guid inputs.
            DbParameter tenantIdParam = cmd.CreateParameter();
            tenantIdParam.ParameterName = "@tenantId";

            tenantIdParam.DbType = DbType.Guid;
            tenantIdParam.Direction = ParameterDirection.Input;
            tenantIdParam.Value = tenantId;
            cmd.Parameters.Add(tenantIdParam);


            DbParameter teamspaceIdParam = cmd.CreateParameter();
            teamspaceIdParam.ParameterName = "@teamspaceId";
            teamspaceIdParam.DbType = DbType.Guid;
            teamspaceIdParam.Direction = ParameterDirection.Input;
            teamspaceIdParam.Value = teamspaceId;
            cmd.Parameters.Add(teamspaceIdParam);

            DbParameter S = cmd.CreateParameter();
            S.ParameterName = "@StoreId";
            S.DbType = DbType.Guid;
            S.Direction = ParameterDirection.Input;
            S.Value = StoreId;
            cmd.Parameters.Add(S);

            DbParameter scriptIdParam = cmd.CreateParameter();
            scriptIdParam.ParameterName = "@scriptId";
            scriptIdParam.DbType = DbType.Guid;
            scriptIdParam.Direction = ParameterDirection.Input;
            scriptIdParam.Value = scriptId;
            cmd.Parameters.Add(scriptIdParam);


            try
            {

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Open)
                    context.Database.Connection.Open();

                DbDataReader reader = cmd.ExecuteReader();
                var x = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptFileInfoEnt>(reader).ToList();

                //MANDATORY YOU MUST READ IN SAME ORDER AS THE SELECT QUERY
                reader.NextResult();
                var scriptInfo = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptMetaInfoEntRaw>(reader).ToList();

                reader.NextResult();
                var Data_Templates = ((IObjectContextAdapter)context).ObjectContext.Translate<DataTemplateEnt>(reader).ToList();
                reader.NextResult();
                var SupportingDocuments = ((IObjectContextAdapter)context).ObjectContext.Translate<SupportingDocumentEnt>(reader).ToList();
                reader.NextResult();
                var InputFiles = ((IObjectContextAdapter)context).ObjectContext.Translate<InputFileEnt>(reader).ToList();
                reader.Close();

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();


                var ScriptFileBlob = scriptInfo.Where(y => y.ScriptOrder == 1).OrderBy(y => y.BlobType == 1 ? 0 : 1).Select(i => new ScriptBlobEnt { FileContent = i.FileContent, Id = i.BlobFileId }).FirstOrDefault();//for job files

                // Same projection as in GetScriptById but without BlobType, so ScriptFiles entries
                // here carry that property's default value.
                var ScriptFiles = scriptInfo.Select(i => new ScriptMetaInfoEnt
                {
                    FileId = i.FileId,
                    State = i.State,
                    Title = i.Title,
                    SAPObject = i.SAPObject,
                    ClientData = i.ClientData,
                    DataSource = i.DataSource,
                    RecordingMode = i.RecordingMode,
                    ParentFileId = i.ParentFileId,
                    ScriptOrder = i.ScriptOrder
                }).ToList();

                // Only ScriptInfo and ScriptFiles are filled; a caller reading Data_Templates,
                // ScriptFileBlob, SupportingFiles or InputFiles from this result gets their
                // defaults.
                if (x != null && x.Count > 0)
                {
                    ScriptProjectionEnt = new ScriptProjectionEnt();
                    ScriptProjectionEnt.ScriptInfo = x;
                    ScriptProjectionEnt.ScriptFiles = ScriptFiles;
                }

                return ScriptProjectionEnt;
            }
            catch (Exception ex)
            {
                // Same rethrow as in GetScriptById: only the message survives.
                throw new Exception(ex.Message);
            }
            finally
            {
                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();
            }

        }

        /// <summary>
        /// Versioned counterpart of GetScriptWithInfoOnly. It calls [GetScriptByIdVersion] with a
        /// fifth input, the version, and returns a ScriptProjectionWithVersionEnt holding only the
        /// file-info rows and the per-file metadata.
        /// </summary>
        public ScriptProjectionWithVersionEnt GetScriptWithInfoOnlyVersion(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId, short Version)
        {
            ScriptProjectionWithVersionEnt ScriptProjectionEnt = null;
            DbCommand cmd = context.Database.Connection.CreateCommand();

            if (IsTransactionRunning())
                cmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            cmd.CommandText = "[GetScriptByIdVersion]";
            cmd.CommandType = CommandType.StoredProcedure;

            // The first four inputs match GetScriptById; the version follows as the fifth.
            DbParameter tenantIdParam = cmd.CreateParameter();
            tenantIdParam.ParameterName = "@tenantId";

            tenantIdParam.DbType = DbType.Guid;
            tenantIdParam.Direction = ParameterDirection.Input;
            tenantIdParam.Value = tenantId;
            cmd.Parameters.Add(tenantIdParam);


            DbParameter teamspaceIdParam = cmd.CreateParameter();
            teamspaceIdParam.ParameterName = "@teamspaceId";
            teamspaceIdParam.DbType = DbType.Guid;
            teamspaceIdParam.Direction = ParameterDirection.Input;
            teamspaceIdParam.Value = teamspaceId;
            cmd.Parameters.Add(teamspaceIdParam);


            DbParameter S = cmd.CreateParameter();
            S.ParameterName = "@StoreId";
            S.DbType = DbType.Guid;
            S.Direction = ParameterDirection.Input;
            S.Value = StoreId;
            cmd.Parameters.Add(S);

            DbParameter scriptIdParam = cmd.CreateParameter();
            scriptIdParam.ParameterName = "@scriptId";
            scriptIdParam.DbType = DbType.Guid;
            scriptIdParam.Direction = ParameterDirection.Input;
            scriptIdParam.Value = scriptId;
            cmd.Parameters.Add(scriptIdParam);

            // Sent as DbType.Int16, matching the short argument.
            DbParameter versionIdParam = cmd.CreateParameter();
            versionIdParam.ParameterName = "@version";
            versionIdParam.DbType = DbType.Int16;
            versionIdParam.Direction = ParameterDirection.Input;
            versionIdParam.Value = Version;
            cmd.Parameters.Add(versionIdParam);


            try
            {

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Open)
                    context.Database.Connection.Open();

                DbDataReader reader = cmd.ExecuteReader();
                var x = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptFileInfoEnt>(reader).ToList();

                //MANDATORY YOU MUST READ IN SAME ORDER AS THE SELECT QUERY
                reader.NextResult();
                var scriptInfo = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptMetaInfoEntRaw>(reader).ToList();

                reader.NextResult();
                // Only the first data-template row is mapped; the following NextResult skips any
                // further rows of that set.
                var Data_Templates = ((IObjectContextAdapter)context).ObjectContext.Translate<DataTemplateEnt>(reader).FirstOrDefault();
                reader.NextResult();
                var SupportingDocuments = ((IObjectContextAdapter)context).ObjectContext.Translate<SupportingDocumentEnt>(reader).ToList();
                reader.NextResult();
                // This procedure's input files are mapped to InputFileWithVersionEnt, unlike in
                // the unversioned readers.
                var InputFiles = ((IObjectContextAdapter)context).ObjectContext.Translate<InputFileWithVersionEnt>(reader).ToList();
                reader.Close();

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();


                var ScriptFileBlob = scriptInfo.Where(y => y.ScriptOrder == 1).Select(i => new ScriptBlobEnt { FileContent = i.FileContent, Id = i.BlobFileId }).SingleOrDefault();//for job files

                var ScriptFiles = scriptInfo.Select(i => new ScriptMetaInfoEnt
                {
                    FileId = i.FileId,
                    State = i.State,
                    Title = i.Title,
                    SAPObject = i.SAPObject,
                    ClientData = i.ClientData,
                    DataSource = i.DataSource,
                    RecordingMode = i.RecordingMode,
                    ParentFileId = i.ParentFileId,
                    ScriptOrder = i.ScriptOrder
                }).ToList();

                // As in the unversioned readers, an empty first set leads to a null result.
                if (x != null && x.Count > 0)
                {
                    ScriptProjectionEnt = new ScriptProjectionWithVersionEnt();
                    ScriptProjectionEnt.ScriptInfo = x;
                    ScriptProjectionEnt.ScriptFiles = ScriptFiles;
                }

                return ScriptProjectionEnt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();
            }

        }

        /// <summary>
        /// Gets Solution projection by access.
        /// </summary>
        /// <param name="condition">a query condition</param>
        /// <param name="UserId">user id</param>
        /// <param name="Mask">permission bit</param>
        /// <param name="StoreId">store id</param>
        /// <returns>FR_FileInfo_ScriptFiles JSON result</returns>
        public IQueryable<FR_FileInfo_ScriptFiles> GetByAccess(System.Linq.Expressions.Expression<System.Func<FR_FileInfo_ScriptFiles, bool>> condition, Guid UserId, long Mask, Guid StoreId)
        {
            // Starts from every script file row; a null condition applies no pre-filter, and the
            // access test below is then added to the query.
            var returnData = context.Set<FR_FileInfo_ScriptFiles>().AsQueryable();

            if (condition != null)
            {
                returnData = returnData.Where(condition);
            }
            // The access test does not refer to the file row. The subquery yields 1 when the
            // library with StoreId shares an SSID with a permission row of this user whose Mask
            // equals the argument exactly, and null otherwise, so either all rows that passed the
            // condition come back or none do. Mask is compared for equality, not as bits: a
            // permission row with Mask 3 does not satisfy a request for Mask 1.
            returnData = returnData
                .Where(x => 1 == context.FrLibraries.Where(m => m.id == StoreId)                   //linking Solutions library so that it can be relevant to the library
                                .Join(context.UserPermissionMaskDetails.Where(y => y.UserId == UserId && y.Mask == Mask),  //linking user details so that it can be relevant to document access
                                       FrLibrary => FrLibrary.SSID,
                                       UserPermissionMaskDetails => UserPermissionMaskDetails.SSID,
                                       (FrLibrary, UserPermissionMaskDetails) => 1)
                                .FirstOrDefault())
                .Select(FR_FileInfo_ScriptFiles => FR_FileInfo_ScriptFiles)
                                       .AsQueryable();
            // The query is deferred; nothing runs until the caller enumerates it.
            return returnData;
        }

        /// <summary>
        /// Gets Solution projection by access.
        /// </summary>
        /// <param name="condition">a query condition</param>
        /// <param name="UserId">user id</param>
        /// <param name="Mask">permission bit</param>
        /// <returns>FR_FileInfo_ScriptFiles result</returns>
        public IQueryable<FR_FileInfo_ScriptFiles> GetByAccess(System.Linq.Expressions.Expression<System.Func<FR_FileInfo_ScriptFiles, bool>> condition, Guid UserId, long Mask)
        {
            // Each script row is joined to the user's permission rows that have the same SSID and
            // exactly the given Mask. A row therefore appears once per matching permission row,
            // and not at all when none matches.
            var returnData = context.Set<FR_FileInfo_ScriptFiles>().AsQueryable();

            if (condition != null)
            {
                returnData = returnData.Where(condition);
            }
            returnData = returnData
                .Join(context.UserPermissionMaskDetails.Where(y => y.UserId == UserId && y.Mask == Mask),
                                       FR_FileInfo_ScriptFiles => FR_FileInfo_ScriptFiles.SSID,
                                       UserPermissionMaskDetails => UserPermissionMaskDetails.SSID,
                                       (FR_FileInfo_ScriptFiles, UserPermissionMaskDetails) => FR_FileInfo_ScriptFiles)
                                       .AsQueryable();
            return returnData;
        }

        public ScriptProjectionEnt GetScriptByName(Guid tenantId, Guid teamspaceId, string filename, string libraryname)
        {

            ScriptProjectionEnt ScriptProjectionEnt = null;
            DbCommand cmd = context.Database.Connection.CreateCommand();

            if (IsTransactionRunning())
                cmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            cmd.CommandText = "[GetScriptById]";
            cmd.CommandType = CommandType.StoredProcedure;

            DbParameter tenantIdParam = cmd.CreateParameter();
            tenantIdParam.ParameterName = "@tenantId";

            tenantIdParam.DbType = DbType.Guid;
            tenantIdParam.Direction = ParameterDirection.Input;
            tenantIdParam.Value = tenantId;
            cmd.Parameters.Add(tenantIdParam);


            DbParameter teamspaceIdParam = cmd.CreateParameter();
            teamspaceIdParam.ParameterName = "@teamspaceId";
            teamspaceIdParam.DbType = DbType.Guid;
            teamspaceIdParam.Direction = ParameterDirection.Input;
            teamspaceIdParam.Value = teamspaceId;
            cmd.Parameters.Add(teamspaceIdParam);

            DbParameter S = cmd.CreateParameter();
            S.ParameterName = "@StoreId";
            S.DbType = DbType.Guid;
            S.Direction = ParameterDirection.Input;
            // DBNull.Value sends SQL NULL for the Guid inputs that the name lookup does not fill.
            S.Value = DBNull.Value;
            cmd.Parameters.Add(S);

            DbParameter scriptIdParam = cmd.CreateParameter();
            scriptIdParam.ParameterName = "@scriptId";
            scriptIdParam.DbType = DbType.Guid;
            scriptIdParam.Direction = ParameterDirection.Input;
            scriptIdParam.Value = DBNull.Value;
            cmd.Parameters.Add(scriptIdParam);

            // Without this check an empty file name would be sent as an empty string; skipping it
            // leaves the parameter out of the call entirely.
            if (!string.IsNullOrEmpty(filename))
            {
                DbParameter fNameParam = cmd.CreateParameter();
                fNameParam.ParameterName = "@filename";
                fNameParam.DbType = DbType.String;
                fNameParam.Direction = ParameterDirection.Input;
                fNameParam.Value = filename;
                cmd.Parameters.Add(fNameParam);
            }

            if (!string.IsNullOrEmpty(libraryname))
            {
                DbParameter lbNameParam = cmd.CreateParameter();
                lbNameParam.ParameterName = "@libraryname";
                lbNameParam.DbType = DbType.String;
                lbNameParam.Direction = ParameterDirection.Input;
                lbNameParam.Value = libraryname;
                cmd.Parameters.Add(lbNameParam);
            }


            try
            {

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Open)
                    context.Database.Connection.Open();

                DbDataReader reader = cmd.ExecuteReader();
                var x = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptFileInfoEnt>(reader).ToList();

                //MANDATORY YOU MUST READ IN SAME ORDER AS THE SELECT QUERY
                reader.NextResult();
                var scriptInfo = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptMetaInfoEntRaw>(reader).ToList();

                reader.NextResult();
                var Data_Templates = ((IObjectContextAdapter)context).ObjectContext.Translate<DataTemplateListItemWithFileEnt>(reader).ToList();
                reader.NextResult();
                var SupportingDocuments = ((IObjectContextAdapter)context).ObjectContext.Translate<SupportingDocumentEnt>(reader).ToList();
                reader.NextResult();
                var InputFiles = ((IObjectContextAdapter)context).ObjectContext.Translate<InputFileEnt>(reader).ToList();
                reader.Close();

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();


                if (Data_Templates != null)
                {
                    foreach (DataTemplateListItemWithFileEnt DT in Data_Templates)
                    {
                        if (DT != null)
                        {
                            DT.ScriptInfo = new ScriptFileListItemEnt();
                            // FirstOrDefault on the file-info list is evaluated again for each of
                            // the six settings; like GetScriptById, this needs a file-info row
                            // whenever templates are returned.
                            DT.ScriptInfo.Autorun = x.FirstOrDefault().Autorun;
                            DT.ScriptInfo.SapSystemID = x.FirstOrDefault().SapSystemID;
                            DT.ScriptInfo.SapConnectionName = x.FirstOrDefault().SapConnectionName;
                            DT.ScriptInfo.SapClient = x.FirstOrDefault().SapClient;
                            DT.ScriptInfo.DataReviewProcess = x.FirstOrDefault().DataReviewProcess;
                            DT.ScriptInfo.SystemPost = x.FirstOrDefault().SystemPost;
                        }

                    }

                }

                // Among ScriptOrder 1 rows, BlobType 1 is sorted ahead of every other value and
                // the first row wins. With rows of BlobType 0 and 1 it returns the BlobType 1
                // content; with only BlobType 0 it returns that row. FirstOrDefault does not throw
                // on several candidates, unlike the SingleOrDefault choice in GetScriptById.
                var ScriptFileBlob = scriptInfo.Where(y => y.ScriptOrder == 1).OrderBy(y => y.BlobType == 1 ? 0 : 1).Select(i => new ScriptBlobEnt { FileContent = i.FileContent, Id = i.BlobFileId }).FirstOrDefault();//for job files

                // BlobType is not copied here, so ScriptFiles entries carry its default value.
                var ScriptFiles = scriptInfo.Select(i => new ScriptMetaInfoEnt
                {
                    FileId = i.FileId,
                    State = i.State,
                    Title = i.Title,
                    SAPObject = i.SAPObject,
                    ClientData = i.ClientData,
                    DataSource = i.DataSource,
                    RecordingMode = i.RecordingMode,
                    ParentFileId = i.ParentFileId,
                    ScriptOrder = i.ScriptOrder
                }).ToList();

                if (x != null && x.Count > 0)
                {
                    ScriptProjectionEnt = new ScriptProjectionEnt();
                    ScriptProjectionEnt.ScriptInfo = x;
                    ScriptProjectionEnt.Data_Templates = Data_Templates;
                    ScriptProjectionEnt.ScriptFileBlob = ScriptFileBlob;
                    ScriptProjectionEnt.ScriptFiles = ScriptFiles;
                    ScriptProjectionEnt.SupportingFiles = SupportingDocuments;
                    ScriptProjectionEnt.InputFiles = InputFiles;
                }

                return ScriptProjectionEnt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();
            }

        }

        /// <summary>
        /// Loads the active input-file rows with this id, then projects them in memory. Select is
        /// lazy, so FirstOrDefault projects only the first row, reading the blob content and the
        /// creator and modifier display names from its navigation properties. Returns null when no
        /// active row exists; the result is typed as object.
        /// </summary>
        public async Task<object> GetSolutionInputfile(Guid InputFileId)
        {
            var inputFiles = await context.FR_FileInfo_InputFiles.Where(x => x.InputFileID == InputFileId && x.State == (int)Entities.Constants.State.Active).ToListAsync();
            var q = inputFiles.Select(b => new InputFileWithFileEnt
            {
                FileContent = b.FR_FileBlob_InputFiles.FileContent,
                CreatedByDisplayName = b.CreatedByUser.DisplayName,
                ModifiedByDisplayName = b.ModifiedByUser.DisplayName,
                TeamspaceId = b.TeamspaceId,
                FileId = b.InputFileID,
                TenantId = b.TenantId,
                CreatedBy = (Guid)b.CreatedBy,
                CreatedDate = b.CreatedDate,
                ModifiedBy = (Guid)b.ModifiedBy,
                ModifiedDate = b.ModifiedDate,
                Locked = b.Locked,
                Title = b.FileName,
                StoreRefId = b.StoreId
            }).FirstOrDefault();
            return q;
        }
        /// <summary>
        /// Works like GetSolutionInputfile but applies no State or IsLatest filter, so every
        /// version of the document is loaded. With no ordering, which version is returned first is
        /// not fixed by the query; State, Version and IsLatest are copied into the result.
        /// </summary>
        public async Task<object> GetSolutionSupportingDocument(Guid SupportingDocumentId)
        {
            var supportingDocuments = await context.FR_FileInfo_SupportingDocuments.Where(x => x.SupportingDocumentID == SupportingDocumentId).ToListAsync();
            var q = supportingDocuments.Select(b => new SupportingDocumentWithFileEnt
            {
                FileContent = b.FR_FileBlob_SupportingDocuments.FileContent,
                CreatedByDisplayName = b.CreatedByUser.DisplayName,
                ModifiedByDisplayName = b.ModifiedByUser.DisplayName,
                TeamspaceId = b.TeamspaceId,
                FileId = b.SupportingDocumentID,
                State = b.State,
                TenantId = b.TenantId,
                Version = b.Version,
                CreatedBy = (Guid)b.CreatedBy,
                CreatedDate = b.CreatedDate,
                ModifiedBy = (Guid)b.ModifiedBy,
                ModifiedDate = b.ModifiedDate,
                IsLatest = b.IsLatest,
                Locked = b.Locked,
                Title = b.FileName,
                StoreRefId = b.StoreId
            }).FirstOrDefault();
            return q;
        }

        /// <summary>
        /// Reads a data template through [GetDataTemplateById], with the same transaction and
        /// connection handling as the script readers. The first result set holds the template with
        /// its file and the second the script settings; the first settings row is attached to the
        /// first template row as its ScriptInfo. An empty first set gives null.
        /// </summary>
        public DataTemplateProjectionEnt GetDataTemplateById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid DataTemplateId)
        {
            Logger.LogDebug("Entering GetDataTemplateById");
            // Information-level entry with all four ids of the request.
            Logger.LogInformation($"Requesting Template with tenantId {tenantId}, teamspaceId {teamspaceId}, StoreId {StoreId}, DataTemplateId {DataTemplateId}");
            DataTemplateProjectionEnt DataTemplateProjectionEnt = null;
            DbCommand cmd = context.Database.Connection.CreateCommand();

            if (IsTransactionRunning())
                cmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            cmd.CommandText = "[GetDataTemplateById]";
            cmd.CommandType = CommandType.StoredProcedure;

            DbParameter tenantIdParam = cmd.CreateParameter();
            tenantIdParam.ParameterName = "@tenantId";

            tenantIdParam.DbType = DbType.Guid;
            tenantIdParam.Direction = ParameterDirection.Input;
            tenantIdParam.Value = tenantId;
            cmd.Parameters.Add(tenantIdParam);


            DbParameter teamspaceIdParam = cmd.CreateParameter();
            teamspaceIdParam.ParameterName = "@teamspaceId";
            teamspaceIdParam.DbType = DbType.Guid;
            teamspaceIdParam.Direction = ParameterDirection.Input;
            teamspaceIdParam.Value = teamspaceId;
            cmd.Parameters.Add(teamspaceIdParam);

            DbParameter S = cmd.CreateParameter();
            S.ParameterName = "@StoreId";
            S.DbType = DbType.Guid;
            S.Direction = ParameterDirection.Input;
            S.Value = StoreId;
            cmd.Parameters.Add(S);


            DbParameter scriptIdParam = cmd.CreateParameter();
            scriptIdParam.ParameterName = "@datatemplateId";
            scriptIdParam.DbType = DbType.Guid;
            scriptIdParam.Direction = ParameterDirection.Input;
            scriptIdParam.Value = DataTemplateId;
            cmd.Parameters.Add(scriptIdParam);


            try
            {

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Open)
                    context.Database.Connection.Open();

                DbDataReader reader = cmd.ExecuteReader();
                var x = ((IObjectContextAdapter)context).ObjectContext.Translate<DataTemplateWithFileEnt>(reader).ToList();

                //MANDATORY YOU MUST READ IN SAME ORDER AS THE SELECT QUERY
                reader.NextResult();
                var ScriptInfo = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptFileListItemEnt>(reader).ToList();
                // Moving on once more before closing is harmless: NextResult returns false when no
                // further set exists.
                reader.NextResult();
                reader.Close();

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();

                if (x != null && x.Count > 0)
                {
                    DataTemplateProjectionEnt = new DataTemplateProjectionEnt();
                    DataTemplateProjectionEnt.DataTemplateFile = x.FirstOrDefault();
                    // ScriptInfo stays null when the second set is empty.
                    DataTemplateProjectionEnt.DataTemplateFile.ScriptInfo = ScriptInfo.FirstOrDefault();
                }

                return DataTemplateProjectionEnt;
            }
            catch (Exception ex)
            {
                // Same rethrow as the script readers: only the message survives.
                throw new Exception(ex.Message);
            }
            finally
            {
                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();
                // Logged in finally, so the exit message appears after a result and after an
                // exception alike.
                Logger.LogDebug("Exiting GetDataTemplateById");
            }

        }

        /// <summary>
        /// This method is for External Repository services, this is NOT a test method
        /// method to get permission of script by using Id of script
        /// </summary>
        /// <param name="scriptInfo">scriptInfo entity</param>
        /// <returns>return List of Permission entity</returns>
        public async Task<List<PermissionGrouping>> GetSolutionPermissionPermissionsAsync(FR_FileInfo_ScriptFiles scriptInfo)
        {
            // Builds a solution's permission groups from the library permission rows sharing its
            // SSID, leaving out the Owner role. The method contains no await, so the query runs
            // synchronously and the returned task is already complete.
            List<PermissionGrouping> SolutionPermission = new List<PermissionGrouping>();

            // The explicit SSID != null check keeps rows with a null SSID out even when the
            // script's own SSID is null. Grouping by RoleCodeName gives one entry per role: rows
            // (Editor, group A), (Editor, group B) and (Viewer, group C) become Editor with A and
            // B, and Viewer with C. DefaultPermisson is the script's own value on every entry, and
            // PermissionMode is always "Solution".
            SolutionPermission = context.LibraySolutionPermissionEntities.Where(x => x.SSID == scriptInfo.SSID && x.SSID != null && x.RoleCodeName != "Owner")
                         .GroupBy(db => db.RoleCodeName)
                         .Select(dbrole => new PermissionGrouping
                         {
                             RoleCodeName = dbrole.Key,
                             DefaultPermisson = scriptInfo.DefaultPermssion,
                             PermissionMode = "Solution",
                             Groups = dbrole.Select(x => new AllowedGroup { Name = x.Name, GroupId = x.GroupId }).ToList()
                         }).ToList();
            return SolutionPermission;
        }

        /// <summary>
        /// method to get ALL apps Solutions.
        /// </summary>
        /// <param name="UserId">User ID.</param>
        /// <param name="TeamspaceId">Teamspace ID.</param>
        /// <param name="TenantId">tenant ID.</param>
        /// <returns>return List of scripts</returns>

        public IQueryable<ScripsInfowithLibName> getAllAppsSolutions(Guid UserId, Guid? TeamspaceId, Guid TenantId)
        {
            // Takes the latest active solutions of the tenant, narrowed to one teamspace when
            // TeamspaceId is given, and pairs each with its library's name and type through
            // StoreId. A solution whose StoreId matches no library is dropped by the inner join,
            // and the query stays deferred.
            IQueryable<ScripsInfowithLibName> ScripsInfo;
            if (TeamspaceId == null)
            {
                ScripsInfo = context.FR_FileInfo_ScriptFiles.Where(x => x.TenantId == TenantId && x.State == (int)Entities.Constants.State.Active && x.IsLatest == true)
                                        .Join(context.FrLibraries,   //linking Solutions library so that it can be relevant to the library
                                                    scriptFiles => scriptFiles.StoreId,
                                                    Library => Library.id,
                                                    (scriptFiles, Library) => new ScripsInfowithLibName
                                                    {
                                                        LibraryName = Library.Name,
                                                        LibraryType = (int)Library.Type,
                                                        scriptFiles = scriptFiles
                                                    }).AsQueryable();
            }
            else
            {
                ScripsInfo = context.FR_FileInfo_ScriptFiles.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.State == (int)Entities.Constants.State.Active && x.IsLatest == true)
                                        .Join(context.FrLibraries,  //linking Solutions library so that it can be relevant to the library
                                        scriptFiles => scriptFiles.StoreId,
                                        Library => Library.id,
                                        (scriptFiles, Library) => new ScripsInfowithLibName
                                        {
                                            LibraryName = Library.Name,
                                            LibraryType = (int)Library.Type,
                                            scriptFiles = scriptFiles
                                        }).AsQueryable();


            }
            return ScripsInfo;
        }
        /// <summary>
        /// method to get ALL apps, Global, Team Spaces Solutions.
        /// </summary>
        /// <param name="TeamspaceId">Teamspace ID.</param>
        /// <param name="TenantId">tenant ID.</param>
        /// <returns>return List of scripts</returns>

        public List<FR_SolutionInfo> GetAllAppsAndGlobalSolutions(Guid? TeamspaceId, Guid TenantId)
        {
            // Latest active solutions from libraries of Type 12, with their library and teamspace
            // names; unlike the methods around it, ToList runs the query at once.
            List<FR_SolutionInfo> ScripsInfo;
            if (TeamspaceId == null)
            {
                // Without a teamspace, rows of Scope 1 or 2 across the tenant are taken. In the
                // second join's result selector, the parameter named teamspace is the
                // script-and-library pair and the one named Library is the TeamSpace row, so
                // TeamspaceName comes from the teamspace and LibraryName from the library.
                ScripsInfo = context.FR_FileInfo_ScriptFiles.Where(x => x.TenantId == TenantId && (x.Scope == 1 || x.Scope == 2) && x.State == (int)Entities.Constants.State.Active && x.IsLatest)
               .Join(context.FrLibraries.Where(x => x.Type == 12),   //linking Solutions library so that it can be relevant to the library
                                               scriptFiles => scriptFiles.StoreId,
                                               Library => Library.id,
                                               (scriptFiles, Library) => new { scriptFiles, Library }).Join(context.TeamSpace, teamspace => teamspace.scriptFiles.TeamspaceId, teamspace => teamspace.TeamSpaceId,
                                               (teamspace, Library) => new FR_SolutionInfo { LibraryName = teamspace.Library.Name, TeamspaceName = Library.Name, scriptFiles = teamspace.scriptFiles }).ToList();

            }
            else
            {
                // With a teamspace, its own rows are taken plus Scope 2 rows of any teamspace in
                // the tenant; scripts whose teamspace has no TeamSpace row drop out of the join.
                ScripsInfo = context.FR_FileInfo_ScriptFiles.Where(x => x.TenantId == TenantId && (x.TeamspaceId == TeamspaceId || x.Scope == 2) && x.State == (int)Entities.Constants.State.Active && x.IsLatest)
                        .Join(context.FrLibraries.Where(x => x.Type == 12),  //linking Solutions library so that it can be relevant to the library
                                                scriptFiles => scriptFiles.StoreId,
                                                Library => Library.id,
                                                (scriptFiles, Library) => new { scriptFiles, Library }).Join(context.TeamSpace, teamspace => teamspace.scriptFiles.TeamspaceId, teamspace => teamspace.TeamSpaceId,
                                               (teamspace, Library) => new FR_SolutionInfo { LibraryName = teamspace.Library.Name, TeamspaceName = Library.Name, scriptFiles = teamspace.scriptFiles }).ToList();

            }
            return ScripsInfo;
        }

        /// <summary>
        /// Method to get workflow file by workflow id
        /// </summary>
        /// <param name="workflowId">workflow Id</param>
        /// <returns>return list of binary content from the script blob file</returns>
        public object GetSolutionWorkflowFile(Guid workflowId)
        {
            // Returns the blob content and FileID of the first composer package row with this id,
            // wrapped in an FR_FileBlob_SolutionFiles, or null when there is none.
            return context.FR_FileInfo_ComposerPkg.Where(x => x.ComposerPkgID == workflowId).Select(b => new FR_FileBlob_SolutionFiles { FileContent = b.FR_FileBlob_SolutionFiles.FileContent, FileID = b.FileID }).FirstOrDefault();
        }

        #region Not being used, cross RI issue

        /// <summary>
        /// Method to get to get Solution Objects from the SCRIPT
        /// </summary>
        /// <param name="tenantId">Id of the tenant</param>
        /// <param name="teamspaceId">Id of the team space</param>
        /// <param name="StoreId">Id of the ref store</param>
        /// <param name="scriptId">Id of the script</param>
        /// <returns>return script entity</returns>
        public ScriptProjectionWithoutContentEnt GetSolutionWithoutContentByIdAsync(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId)
        {
            // Runs synchronously like GetScriptById and reads the same five sets, but returns no
            // blob. The third set is mapped to DataTemplateListItemEnt, and no script settings are
            // copied into the templates; the result stays null unless the first set has rows.
            ScriptProjectionWithoutContentEnt ScriptProjectionEnt = null;
            DbCommand cmd = context.Database.Connection.CreateCommand();

            if (IsTransactionRunning())
                cmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            cmd.CommandText = "[GetScriptById]";
            cmd.CommandType = CommandType.StoredProcedure;

            DbParameter tenantIdParam = cmd.CreateParameter();
            tenantIdParam.ParameterName = "@tenantId";

            tenantIdParam.DbType = DbType.Guid;
            tenantIdParam.Direction = ParameterDirection.Input;
            tenantIdParam.Value = tenantId;
            cmd.Parameters.Add(tenantIdParam);


            DbParameter teamspaceIdParam = cmd.CreateParameter();
            teamspaceIdParam.ParameterName = "@teamspaceId";
            teamspaceIdParam.DbType = DbType.Guid;
            teamspaceIdParam.Direction = ParameterDirection.Input;
            teamspaceIdParam.Value = teamspaceId;
            cmd.Parameters.Add(teamspaceIdParam);

            DbParameter S = cmd.CreateParameter();
            S.ParameterName = "@StoreId";
            S.DbType = DbType.Guid;
            S.Direction = ParameterDirection.Input;
            S.Value = StoreId;
            cmd.Parameters.Add(S);

            DbParameter scriptIdParam = cmd.CreateParameter();
            scriptIdParam.ParameterName = "@scriptId";
            scriptIdParam.DbType = DbType.Guid;
            scriptIdParam.Direction = ParameterDirection.Input;
            scriptIdParam.Value = scriptId;
            cmd.Parameters.Add(scriptIdParam);


            try
            {

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Open)
                    context.Database.Connection.Open();

                DbDataReader reader = cmd.ExecuteReader();
                var x = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptFileInfoEnt>(reader).ToList();

                //MANDATORY YOU MUST READ IN SAME ORDER AS THE SELECT QUERY
                reader.NextResult();
                var scriptInfo = ((IObjectContextAdapter)context).ObjectContext.Translate<ScriptMetaInfoEntRaw>(reader).ToList();
                reader.NextResult();
                var Data_Templates = ((IObjectContextAdapter)context).ObjectContext.Translate<DataTemplateListItemEnt>(reader).ToList();
                reader.NextResult();
                var SupportingDocuments = ((IObjectContextAdapter)context).ObjectContext.Translate<SupportingDocumentEnt>(reader).ToList();
                reader.NextResult();
                var InputFiles = ((IObjectContextAdapter)context).ObjectContext.Translate<InputFileEnt>(reader).ToList();
                reader.Close();

                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();


                var ScriptFiles = scriptInfo.Select(i => new ScriptMetaInfoEnt
                {
                    FileId = i.FileId,
                    State = i.State,
                    Title = i.Title,
                    SAPObject = i.SAPObject,
                    ClientData = i.ClientData,
                    DataSource = i.DataSource,
                    RecordingMode = i.RecordingMode,
                    ParentFileId = i.ParentFileId,
                    ScriptOrder = i.ScriptOrder
                }).ToList();

                if (x != null && x.Count > 0)
                {
                    ScriptProjectionEnt = new ScriptProjectionWithoutContentEnt();
                    ScriptProjectionEnt.ScriptInfo = x;
                    ScriptProjectionEnt.Data_Templates = Data_Templates;
                    ScriptProjectionEnt.ScriptFiles = ScriptFiles;
                    ScriptProjectionEnt.SupportingFiles = SupportingDocuments;
                    ScriptProjectionEnt.InputFiles = InputFiles;
                }

                return ScriptProjectionEnt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (!IsTransactionRunning() && context.Database.Connection.State != ConnectionState.Closed)
                    context.Database.Connection.Close();
            }

        }

        /// <summary>
        /// Create a new context having the script model only.
        /// </summary>
        /// <param name="dbModelBuilder">DB Model Builder.</param>
        /// <returns>DbContext</returns>
        public System.Data.Entity.DbContext CreateNewDBContext(System.Data.Entity.DbModelBuilder dbModelBuilder)
        {
            // A null initializer for DbContext turns off database initialization for contexts of
            // exactly that type, so the new context neither creates nor checks the database when
            // first used.
            Database.SetInitializer<DbContext>(null);
            // The model is built against the repository's current connection, which EF uses to
            // work out the provider and its manifest; the new context opens its own connection
            // from the FinxDB connection string entry.
            return new System.Data.Entity.DbContext("name=FinxDB", dbModelBuilder.Build(context.Database.Connection).Compile());
        }
        #endregion

        /// <summary>
        /// Builds the select query for the reference data of a solution
        /// </summary>
        /// <param name="StoreId">Id of the ref store</param>
        /// <param name="ScriptId">Id of the script</param>
        /// <param name="properties">Reference data properties</param>
        /// <param name="solutionViewName">solution view name</param>
        /// <param name="filterQuery">filter query</param>
        /// <returns>select query</returns>
        public string SelectReferenceDataLibraryQuery(Guid StoreId, Guid ScriptId, JObject properties, string solutionViewName, string filterQuery = "")
        {

            string DynamicProperties = null;
            string completeQuery = string.Empty;
            string crossQuery = null;
            if (properties != null)
            {
                // Each JSON property becomes a column: its name is the column name, looked up in
                // the JSON under that same name, and its value's text is used verbatim as the SQL
                // type. For {"Amount":"decimal(18,2)","Code":"nvarchar(50)"} this gives
                // DynamicProperties ", Data.[Amount], Data.[Code]" and crossQuery "CROSS APPLY
                // OPENJSON(Data) WITH( [Amount] decimal(18,2) ,[Code] nvarchar(50)  ) Data  ".
                crossQuery = "CROSS APPLY OPENJSON(Data) WITH( ";
                foreach (JProperty item in properties.Children())
                {
                    // A ] in the name is doubled so the name stays a single bracketed identifier:
                    // a]b becomes [a]]b].
                    string name = item.Name.Replace("]", "]]");
                    DynamicProperties += $", Data.[{name}]";
                    crossQuery += $"[{name}] {item.Value?.ToString()} ,";
                }
                // Drops the comma left after the last column, before the closing parenthesis and
                // the Data alias are added.
                crossQuery = crossQuery.TrimEnd(',');
                crossQuery += " ) Data  ";
            }

            // With a filter, only the dynamic columns are selected, with their leading comma
            // stripped, and the filter text is appended after "and" unchanged.
            if (!string.IsNullOrEmpty(filterQuery))
            {
                DynamicProperties = DynamicProperties.TrimStart(',');
                var tempQuery = "SELECT {0} from FR_FileInfo_ReferenceData RD {1} where IsLatest = 1 and StoreId ='{2}' and ScriptId= '{3}' and {4}";
                // Guid.ToString() yields only hex digits and hyphens, which is what ends up
                // between the quotes for StoreId and ScriptId.
                completeQuery = string.Format(tempQuery, DynamicProperties, crossQuery, StoreId.ToString(), ScriptId.ToString(), filterQuery);
            }
            else
            {
                // Without a filter, the fixed RD columns come first and the dynamic ones follow.
                // When properties is null, both placeholders format as empty, leaving only the
                // fixed columns and no CROSS APPLY.
                var tempQuery = "SELECT RD.[ScriptId], RD.[Note],RD.[Data],RD.[Version],RD.[CreatedBy],RD.[CreatedDate],RD.[StoreId],RD.[ModifiedBy],RD.[ModifiedDate] {0} from FR_FileInfo_ReferenceData RD {1} where IsLatest = 1 and StoreId ='{2}' and ScriptId= '{3}'";
                completeQuery = string.Format(tempQuery, DynamicProperties, crossQuery, StoreId.ToString(), ScriptId.ToString());
            }

            return completeQuery;
        }

        /// <summary>
        /// Select RD query
        /// </summary>
        /// <param name="StoreId">Store id</param>
        /// <param name="ScriptId">Script id</param>
        /// <param name="properties">properties</param>
        /// <param name="solutionViewName">Solution view name</param>
        /// <param name="fieldMappings">field mapping</param>
        /// <returns>select query</returns>
        public string SelectReferenceDataLibraryQueryForOData(Guid StoreId, Guid ScriptId, JObject properties, string solutionViewName, Dictionary<string, string> fieldMappings)
        {
            // Builds the same select as the unfiltered query, but each column reads an explicit
            // JSON path, so the column keeps the property name while its value comes from the
            // mapped field name.
            string DynamicProperties = null;
            string crossQuery = null;
            var tempQuery = "SELECT RD.[ScriptId], RD.[Note],RD.[Data],RD.[Version],RD.[CreatedBy],RD.[CreatedDate],RD.[StoreId],RD.[ModifiedBy],RD.[ModifiedDate] {0} from FR_FileInfo_ReferenceData RD {1} where IsLatest = 1 and StoreId ='{2}' and ScriptId= '{3}'";

            if (properties != null)
            {
                crossQuery = "CROSS APPLY OPENJSON(Data) WITH( ";
                foreach (JProperty item in properties.Children())
                {
                    string newFieldName = item.Name;
                    // TryGetValue sets the out value to null when the key is absent, hence the
                    // reassignment; an unmapped property reads the JSON key of its own name.
                    if (!fieldMappings.TryGetValue(item.Name, out newFieldName))
                        newFieldName = item.Name;
                    string name = item.Name.Replace("]", "]]");
                    DynamicProperties += $", Data.[{name}]";
                    // The path is an N'...' literal with the key in double quotes, so keys
                    // containing spaces or dots still resolve, and any single quote in the key is
                    // doubled. For property Customer of type nvarchar(100) mapped to customer
                    // name, this adds [Customer] nvarchar(100) N'$."customer name"' to the WITH
                    // list.
                    crossQuery += $"[{name}] {item.Value?.ToString()} N'$.\"{newFieldName.Replace("'", "''")}\"' ,";
                }
                crossQuery = crossQuery.TrimEnd(',');
                crossQuery += " ) Data  ";
            }



            return string.Format(tempQuery, DynamicProperties, crossQuery, StoreId.ToString(), ScriptId.ToString());
        }

        /// <summary>
        /// CreateReferenceDataLibraryView
        /// </summary>
        /// <param name="StoreId">store id</param>
        /// <param name="ScriptId">script id</param>
        /// <param name="properties">Reference data properties</param>
        /// <param name="solutionViewName">solution view name</param>
        /// <returns>true or false</returns>
        public async Task<bool> CreateReferenceDataLibraryView(Guid StoreId, Guid ScriptId, JObject properties, string solutionViewName)
        {

            string DynamicProperties = null;
            // The template drops an existing object of the view's name and then creates the view,
            // each through EXECUTE('...') so that each runs as its own batch. CREATE VIEW must be
            // the first statement in a batch, so it cannot follow the IF directly.
            string completeQuery = "IF OBJECT_ID('{0}') IS NOT NULL BEGIN EXECUTE ( 'Drop View {0} ') End ";
            completeQuery += " EXECUTE ( 'Create {1} ') ";
            string crossQuery = null;
            // Spaces are removed before bracketing: "My Solution" becomes [MySolution].
            solutionViewName = solutionViewName.Replace(" ", "");
            // The name is a bracketed identifier inside the quoted statements, its brackets and quotes doubled.
            solutionViewName = "[" + solutionViewName.Replace("]", "]]").Replace("'", "''") + "]";
            // The view body sits inside the quoted EXECUTE text, so its id literals use doubled
            // quotes, which become single quotes when EXECUTE runs the inner statement.
            string tempQuery = " view {0} as SELECT RD.[ScriptId], RD.[Note],RD.[Data],RD.[Version],RD.[CreatedBy],RD.[CreatedDate],RD.[StoreId],RD.[ModifiedBy],RD.[ModifiedDate] {1} from FR_FileInfo_ReferenceData RD {2} where IsLatest = 1 and StoreId =''{3}'' and ScriptId= ''{4}''";
            if (properties != null)
            {
                crossQuery = "CROSS APPLY OPENJSON(Data) WITH( ";
                foreach (JProperty item in properties.Children())
                {
                    // Within the quoted Create statement a quote of the name is doubled as well.
                    string name = item.Name.Replace("]", "]]").Replace("'", "''");
                    DynamicProperties += $", Data.[{name}]";
                    crossQuery += $"[{name}] {item.Value?.ToString()} ,";
                }
                crossQuery = crossQuery.TrimEnd(',');
                crossQuery += " ) Data  ";
            }

            // newview is passed to the second Format as an argument, not as its format string, so
            // braces in names or types are not interpreted there. For "My Solution" the result
            // reads IF OBJECT_ID('[MySolution]') IS NOT NULL BEGIN EXECUTE ( 'Drop View
            // [MySolution] ') End  EXECUTE ( 'Create  view [MySolution] as SELECT ... ').
            var newview = string.Format(tempQuery, solutionViewName, DynamicProperties, crossQuery, StoreId.ToString(), ScriptId.ToString());
            string query = string.Format(completeQuery, solutionViewName, newview);
            // When no transaction is running, EF6 wraps the batch in one of its own by default; a
            // failure surfaces as an exception, and the result is true otherwise.
            await this.context.Database.ExecuteSqlCommandAsync(query);
            return true;
        }

        /// <summary>
        /// method to get solution Histoy list.
        /// </summary>
        /// <param name="TeamspaceId">Teamspace ID.</param>
        /// <param name="TenantId">Tenant ID.</param>
        /// <param name="libraryId">libraryId ID.</param>
        /// <param name="solutionId">solutionId ID.</param>
        /// <returns>return List of scripts</returns>

        public IQueryable<ScripsInfowithLibName> getSolutionHistory(Guid TeamspaceId, Guid TenantId, Guid libraryId, Guid solutionId)
        {
            // Returns all active versions of one solution in one library, since IsLatest is not
            // filtered, each with the library's name and type; the query stays deferred.
            IQueryable<ScripsInfowithLibName> ScripsInfo;
            ScripsInfo = context.FR_FileInfo_ScriptFiles.Where(x => x.TenantId == TenantId && x.ScriptId == solutionId && x.StoreId == libraryId && x.State == (int)Entities.Constants.State.Active)
                                    .Join(context.FrLibraries,   //linking Solutions library so that it can be relevant to the library
                                    scriptFiles => scriptFiles.StoreId,
                                    Library => Library.id,
                                    (scriptFiles, Library) => new ScripsInfowithLibName
                                    {
                                        LibraryName = Library.Name,
                                        LibraryType = (int)Library.Type,
                                        scriptFiles = scriptFiles,
                                    }).AsQueryable();
            return ScripsInfo;
        }

        /// <summary>
        /// Gets the solutions with process count.
        /// </summary>
        /// <param name="condition">Expression condition.</param>
        /// <returns></returns>
        public IQueryable<AppSolutionsLibraryProcesseswithPermission> GetAppSolutionswithProcessCount(System.Linq.Expressions.Expression<System.Func<AppSolutionsLibraryProcesseswithPermission, bool>> condition)
        {
            // Without a condition, the whole Set<AppSolutionsLibraryProcesseswithPermission>() is
            // returned; with one, the query starts from the context's AppSolutionsWithProcessCount
            // set and is filtered.
            var returnData = context.Set<AppSolutionsLibraryProcesseswithPermission>().AsQueryable();

            if (condition != null)
            {
                returnData = context.AppSolutionsWithProcessCount.Where(condition).AsQueryable();
            }
            return returnData;
        }

        /// <summary>
        /// Gets the solutions with task count.
        /// </summary>
        /// <param name="condition">Expression condition.</param>
        /// <returns></returns>
        public IQueryable<AppSolutionsLibraryTask> GetAppSolutionswithTaskCount(System.Linq.Expressions.Expression<System.Func<AppSolutionsLibraryTask, bool>> condition)
        {
            // Same pattern: without a condition, the whole Set<AppSolutionsLibraryTask>() is
            // returned; otherwise the context's AppSolutionsLibraryTask set is filtered.
            var returnData = context.Set<AppSolutionsLibraryTask>().AsQueryable();

            if (condition != null)
            {
                returnData = context.AppSolutionsLibraryTask.Where(condition).AsQueryable();
            }
            return returnData;
        }

        /// <summary>
        /// Express Conditon
        /// </summary>
        /// <param name="UserId">User id</param>
        /// <param name="TeamspaceId">Team Space ID</param>
        /// <param name="TenantId">Tenant Id</param>
        /// <returns>AppSolutionsWithDataItemCount</returns>
        public async Task<List<AppSolutionsWithDataItemCount>> GetAppSolutionswithDataItemCount(Guid UserId, Guid TeamspaceId, Guid TenantId, string filters)

        {
            // The four values are passed positionally, in the order the exec text lists them.
            // SqlClient treats a parameter whose value is null as not supplied, so a null filters
            // string reaches the procedure as a missing @Filters rather than as NULL.
            return await context.Database.SqlQuery<AppSolutionsWithDataItemCount>(@"exec SolutionListwithDataCount @TenantId,@TeamspaceId,@Filters,@UserId",
          new SqlParameter("@TenantId", TenantId),
          new SqlParameter("@TeamspaceId", TeamspaceId), new SqlParameter("@Filters", filters), new SqlParameter("@UserId", UserId)).ToListAsync();
        }

        /// <summary>
        /// Get solution supporting document
        /// </summary>
        /// <param name="solutionId">Solution Id</param>
        /// <param name="SupportingDocumentname">Supporting Document name</param>
        /// <returns></returns>
        public async Task<object> GetSolutionSupportingDocument(Guid solutionId, string SupportingDocumentname)
        {
            // All is true for an empty collection, so a document linked to no data files matches
            // any solutionId, while one linked to a data file of another solution does not. Only
            // the blob id and content are filled, and the result is null when nothing matches.
            return await context.FR_FileInfo_SupportingDocuments.Where(x => x.FR_FileInfo_DataFiles.All(z => z.ScriptStoreId == solutionId) && x.FileName == SupportingDocumentname && x.IsLatest == true && x.State == (int)Entities.Constants.State.Active).Select(b => new SupportingDocumentWithFileEnt
            {
                FileId = b.FR_FileBlob_SupportingDocuments.FileID,
                FileContent = b.FR_FileBlob_SupportingDocuments.FileContent
            }).FirstOrDefaultAsync();
        }

        /// <summary>
        /// method to get excel templates ny library id.
        /// </summary>
        /// <param name="condition">Express condition.</param>
        /// <returns></returns>
        public IQueryable<ExcelTemplates> GetSolutionsByLibraryId(System.Linq.Expressions.Expression<System.Func<FR_FileInfo_ScriptFiles, bool>> condition, Guid? UserId)
        {
            // Left-joins the matching script files to the given user's favourites. ObjectId is
            // true when a favourite row points at the script and false otherwise, and a script
            // favourited more than once appears once per favourite row. The condition is required,
            // because Where rejects a null expression.
            var returnData = context.FR_FileInfo_ScriptFiles.Where(condition)
                      .GroupJoin(context.Favorites.Where(x => ((Guid?)x.UserId) == UserId),
                      scriptFiles => scriptFiles.ScriptId,
                      Favorites => Favorites.ObjectId,
                      (scriptFiles, db) => new { scriptFiles, db })
                      .SelectMany(
                                h => h.db.DefaultIfEmpty(),
                                (h, sub) => new ExcelTemplates
                                {
                                    scriptFiles = h.scriptFiles,
                                    ObjectId = sub != null ? true : false
                                }).AsQueryable();
            Logger.LogDebug("Exiting getAllAppTemplates");
            return returnData;
        }

        /// <summary>
        /// Asks CheckIfObjectCanBeDeleted about the objects in ids, all passed as one string, at
        /// the given ItemLevel, and returns the procedure's CannotbeDeleted output as a bool.
        /// </summary>
        public async Task<bool> ValidateDeleteItem(string ids, int ItemLevel)
        {
            // A SmallInt output that the procedure fills.
            SqlParameter allowdelete =
      new SqlParameter()
      {
          ParameterName = "CannotbeDeleted ",
          SqlDbType = SqlDbType.SmallInt,
          Direction = ParameterDirection.Output
      };

            // Size -1 makes this output varchar(max), so the procedure's log text is not cut to a
            // fixed length.
            SqlParameter SqlLogs =
           new SqlParameter()
           {
               ParameterName = "Logs  ",
               SqlDbType = SqlDbType.VarChar,
               Size = -1,
               Direction = ParameterDirection.Output
           };

            int result = await this.context.Database.ExecuteSqlCommandAsync("exec CheckIfObjectCanBeDeleted  @ObjectId, @ObjectType,@CannotbeDeleted OUT,@Logs OUT",
                        new SqlParameter("@ObjectId", ids),
                        new SqlParameter("@ObjectType", ItemLevel), allowdelete, SqlLogs);

            // Any non-zero CannotbeDeleted value gives true and zero gives false; a NULL output
            // arrives as DBNull, which Convert.ToBoolean rejects with an InvalidCastException.
            return Convert.ToBoolean(allowdelete.Value);
        }

        public async Task<bool> MarkForDeletion(List<Guid> SolutionIds)
        {
            // Every version of each listed solution is loaded, since no IsLatest filter applies;
            // an empty list loads nothing.
            var SolutionFiles = await this.context.FR_FileInfo_ScriptFiles.Where(f => SolutionIds.Contains(f.ScriptId)).ToListAsync();
            // State 2 is set on the tracked entities only; it reaches the database when the
            // context is saved.
            SolutionFiles.ForEach(a => a.State = 2);
            return true;
        }

        /// <summary>
        /// The latest active solutions of the teamspace the user holds the given permission on,
        /// with their library and whether the user marked them as favourite.
        /// </summary>
        public IQueryable<ExcelTemplates> getAllAppTemplates(Guid UserId, Guid TeamspaceId, Guid TenantId, long Mask)
        {
            // Built on the SSID-joined GetByAccess overload, so a solution repeats once per
            // matching permission row and per favourite row. The solution's library is joined by
            // StoreId, the favourite test becomes ObjectId, and the whole chain stays one deferred
            // query.
            return GetByAccess(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.State == (int)Entities.Constants.State.Active && x.IsLatest, UserId, Mask)
                .Join(context.FrLibraries, scriptFiles => scriptFiles.StoreId, Library => Library.id, (scriptFiles, Library) => new { scriptFiles, Library })
                .GroupJoin(context.Favorites.Where(x => x.UserId == UserId), h => h.scriptFiles.ScriptId, Favorites => Favorites.ObjectId, (h, db) => new { h, db })
                .SelectMany(g => g.db.DefaultIfEmpty(), (g, sub) => new ExcelTemplates
                {
                    LibraryName = g.h.Library.Name,
                    LibraryType = (int)g.h.Library.Type,
                    scriptFiles = g.h.scriptFiles,
                    ObjectId = sub != null
                });
        }

        /// <summary>
        /// Solutions of the teamspace with the number of the user's open tasks in each, per
        /// library and process data item type.
        /// </summary>
        public IQueryable<AppSolutionsWithTaskProcessCount> GetAppSolutionswithTaskCountV2(Guid UserId, Guid TeamspaceId, Guid TenantId)
        {
            // The inner joins to assignment, process and library drop any task missing one of
            // them. Grouping on solution, library, library type and process data item type counts
            // tasks per combination: three tasks in one solution and library, two with item type X
            // and one with Y, give two rows with TaskCount 2 and 1.
            return from task in context.AppSolutionsLibraryTask.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.ActorUserId == UserId)
                   join assign in context.WFAssignment on task.AssignId equals assign.ID
                   join process in context.WFProcess on assign.ProcessId equals process.ID
                   join library in context.FrLibraries on task.LibraryId equals library.id
                   group task by new { task.SolutionId, task.SolutionName, task.LibraryId, task.LibraryName, library.Type, process.ProcessDataItemType } into g
                   select new AppSolutionsWithTaskProcessCount
                   {
                       SolutionId = g.Key.SolutionId,
                       SolutionName = g.Key.SolutionName,
                       LibraryId = g.Key.LibraryId,
                       LibraryName = g.Key.LibraryName,
                       LibraryType = g.Key.Type,
                       ProcessDataItemType = g.Key.ProcessDataItemType,
                       TaskCount = g.Count()
                   };
        }

        /// <summary>
        /// The latest version of the named solution in the named library of the named teamspace;
        /// null when there is none.
        /// </summary>
        public FR_FileInfo_ScriptFiles GetSolutionMetadata(string teamspaceName, string libraryName, string solutionName)
        {
            // Names are matched exactly, with no tenant or State filter, and FirstOrDefault has no
            // ordering, so when several tenants hold the same three names, which row comes back is
            // not fixed by the query.
            return (from script in context.FR_FileInfo_ScriptFiles.Where(x => x.FileName == solutionName && x.IsLatest)
                    join library in context.FrLibraries.Where(x => x.Name == libraryName) on script.StoreId equals library.id
                    join teamspace in context.TeamSpace.Where(x => x.Name == teamspaceName) on script.TeamspaceId equals teamspace.TeamSpaceId
                    select script).FirstOrDefault();
        }

        /// <summary>
        /// Runs a stored procedure with the given parameters and maps each row onto T by column name.
        /// </summary>
        public async Task<List<T>> ExecuteReaderCommand<T>(string storedProcedureName, SqlParameter[] prm)
        {
            // The exec text lists the parameter names in array order, so they must carry the @
            // prefix and follow the procedure's parameter order. "GetItems" with @Id and @Code
            // becomes "exec GetItems @Id, @Code"; with an empty array the text is "exec GetItems
            // ".
            string command = "exec " + storedProcedureName + " " + string.Join(", ", prm.Select(p => p.ParameterName));
            // SqlQuery takes its parameters as an object array, hence the cast; the columns of
            // each row are mapped onto T's properties by name.
            return await context.Database.SqlQuery<T>(command, prm.Cast<object>().ToArray()).ToListAsync();
        }
    }
}
