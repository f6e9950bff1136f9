/*
 * Reads and changes data file records, their blobs and their linked supporting documents through
 * the shared context field, using LINQ queries, raw SQL and stored procedures. Removals and state
 * changes only mark entities on that context, and no method here saves them, so a caller must save
 * the context for them to reach the database. GetDataFileById reads two result sets from one
 * procedure call, and ValidateDeleteItem reads a procedure's output parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL.Repositories
{
    public class FileInfoDataFileRepository : Repository<FR_FileInfo_DataFiles>, IFileInfoDataFileRepository
    {
        #region constructors and destructors
        public FileInfoDataFileRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
        #endregion
        public DbContext CreateNewDBContext(DbModelBuilder dbModelBuilder)
        {
            // Passing null turns off database initialization for the plain DbContext type, so the
            // new context does not try to create or check the schema.
            Database.SetInitializer<DbContext>(null);
            // The model is built against the current connection so that provider details match,
            // then compiled once for the new context.
            DbCompiledModel compiledModel = dbModelBuilder.Build(context.Database.Connection).Compile();
            string val = string.Format("name=FinxDB");
            // The new context opens its own connection from the named connection string, and the
            // caller owns it and must dispose it.
            return new DbContext(val, compiledModel);
        }

        public void RunSql(string Sql)
        {
            // The SQL text runs as given, with no parameters.
            context.Database.ExecuteSqlCommand(Sql);
        }
        public bool DeleteCascading(FR_FileInfo_DataFiles entity)
        {
            // The blob is reached through the navigation property and removed along with the info
            // row. Both deletions stay pending, and true is returned whatever the outcome.
            context.FR_FileBlob_DataFiles.Remove(entity.FR_FileBlob_DataFiles);
            context.FR_FileInfo_DataFiles.Remove(entity);
            return true;
        }

        public FR_FileInfo_DataFiles GetLock(Expression<Func<FR_FileInfo_DataFiles, bool>> condition)
        {
            FR_FileInfo_DataFiles lockdata = null;

            // SingleOrDefault returns null when nothing matches and throws when more than one row
            // matches.
            lockdata = context.FR_FileInfo_DataFiles
                .Where(condition)
                    .SingleOrDefault();
            return lockdata;
        }

        public DataFileProjectionEnt GetDataFileById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid DataFileId)
        {
            DataFileProjectionEnt returnresult = null;


            var cmd = context.Database.Connection.CreateCommand();
            // When a transaction is running, the command joins it and the connection is left
            // alone. Otherwise this method opens and closes the connection itself.
            var closeConnection = !IsTransactionRunning();

            // SqlClient needs the command to carry the open local transaction, so the procedure
            // runs inside the same transaction as the context's other work.
            if (!closeConnection) cmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            cmd.CommandText = "[GetDataFileById]";
            cmd.CommandType = CommandType.StoredProcedure;

            var parameter = cmd.CreateParameter();
            parameter.ParameterName = "@tenantId";
            parameter.DbType = DbType.Guid;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = tenantId;
            cmd.Parameters.Add(parameter);

            var param = cmd.CreateParameter();
            param.ParameterName = "@teamspaceId";
            param.DbType = DbType.Guid;
            param.Direction = ParameterDirection.Input;
            param.Value = teamspaceId;
            cmd.Parameters.Add(param);

            var categoryidparam = cmd.CreateParameter();
            categoryidparam.ParameterName = "@StoreId";
            categoryidparam.DbType = DbType.Guid;
            categoryidparam.Direction = ParameterDirection.Input;
            categoryidparam.Value = StoreId;
            cmd.Parameters.Add(categoryidparam);

            var dataidparam = cmd.CreateParameter();
            dataidparam.ParameterName = "@datafileId";
            dataidparam.DbType = DbType.Guid;
            dataidparam.Direction = ParameterDirection.Input;
            dataidparam.Value = DataFileId;
            cmd.Parameters.Add(dataidparam);

            try
            {
                if (closeConnection && context.Database.Connection.State != ConnectionState.Open) context.Database.Connection.Open();
                var result = cmd.ExecuteReader();
                // Translate maps columns by name, and the result sets must come in the procedure's
                // order: data files first, then supporting documents.
                var spResults = ((IObjectContextAdapter)context)
                 .ObjectContext
                 .Translate<DataFileWithFileEnt>(result).ToList();
                // NextResult moves the reader to the second result set, so the supporting
                // documents can be read.
                result.NextResult();
                var spResults2 = ((IObjectContextAdapter)context)
                .ObjectContext
                .Translate<SupportingDocumentEnt>(result).ToList();
                result.NextResult();
                result.Close();
                if (closeConnection && context.Database.Connection.State != ConnectionState.Closed) context.Database.Connection.Close();

                // ToList never returns null, so every call that doesn't throw gets a projection,
                // possibly with two empty lists.
                if (spResults != null)
                {
                    returnresult = new DataFileProjectionEnt();
                    returnresult.DataFile = spResults;
                    returnresult.SupportingFiles = spResults2;
                }
                return returnresult;
            }
            catch (Exception ex)
            {
                // The new exception carries only the message, not the original type or stack
                // trace.
                throw new Exception(ex.Message);
            }
            finally
            {
                // The state check lets this run safely after the close in the try block has
                // already happened.
                if (closeConnection && context.Database.Connection.State != ConnectionState.Closed) context.Database.Connection.Close();
            }
        }

        public IQueryable<FR_FileInfo_DataFiles> GetByAccess(Expression<Func<FR_FileInfo_DataFiles, bool>> condition, Guid UserId, long Mask, Guid StoreId)
        {
            IQueryable<FR_FileInfo_DataFiles> queryable = context.Set<FR_FileInfo_DataFiles>();
            // When condition is null, only the access check below is applied.
            if (condition != null)
            {
                queryable = queryable.Where(condition);
            }
            // The subquery does not use FR1, so the check passes or fails for all rows at once.
            // Rows pass when library StoreId has an SSID matching a permission row for UserId with
            // exactly Mask. Mask is compared by equality, not by bits, so a request for 4 fails
            // against a stored 6.
            queryable = (from FR1 in queryable
                         where 1 == (from FRLib in context.FrLibraries
                                     where FRLib.id == StoreId
                                     join FR_perms in context.UserPermissionMaskDetails.Where(FR_Perm => FR_Perm.UserId == UserId && FR_Perm.Mask == Mask) on FRLib.SSID equals FR_perms.SSID
                                     select 1).FirstOrDefault()
                         select FR1).AsQueryable();
            // The query is deferred. Both the filter and the access check run in SQL only when the
            // result is enumerated.
            return queryable;
        }

        public IQueryable<FR_FileInfo_DataItemDetailsView> GetByAccess(Expression<Func<FR_FileInfo_DataItemDetailsView, bool>> condition)
        {
            IQueryable<FR_FileInfo_DataItemDetailsView> queryable = context.Set<FR_FileInfo_DataItemDetailsView>();
            if (condition != null)
            {
                // No permission filter applies here. Without a condition, every view row is
                // returned.
                queryable = context.FR_FileInfo_DataItemDetailsViews.Where(condition).AsQueryable();
            }
            return queryable;
        }
        public async Task<object> GetSolutionSupportingDocument(Guid SupportingDocumentId)
        {
            // Only the filter runs in SQL. The projection runs in memory over the loaded entities,
            // and CreatedBy.Value or ModifiedBy.Value throws if that value is null. FirstOrDefault
            // yields null when the ID matches nothing.
            var supportingFileInfo = (await context.FR_FileInfo_SupportingDocuments.Where(x => x.SupportingDocumentID == SupportingDocumentId).ToListAsync()).Select(b => new SupportingDocumentWithFileEnt
            {
                FileContent = b.FR_FileBlob_SupportingDocuments.FileContent,
                CreatedByDisplayName = b.CreatedByUser.DisplayName,
                ModifiedByDisplayName = b.ModifiedByUser.DisplayName,
                TeamspaceId = b.TeamspaceId,
                FileId = b.SupportingDocumentID,
                State = b.State,
                TenantId = b.TenantId,
                Version = b.Version,
                CreatedBy = b.CreatedBy.Value,
                CreatedDate = b.CreatedDate,
                ModifiedBy = b.ModifiedBy.Value,
                ModifiedDate = b.ModifiedDate,
                IsLatest = b.IsLatest,
                Locked = b.Locked,
                Title = b.FileName,
                StoreRefId = b.StoreId
            }).FirstOrDefault();
            return supportingFileInfo;
        }
        public async Task<object> GetDataItemSupportingDocumentBytes(Guid dataItemId, List<string> supportingFiles,
            Guid? tenantId, Guid? teamspaceId)
        {
            // Only documents linked to the given data item are returned.
            var supportingFileInfo = context.FR_FileInfo_SupportingDocuments.Where(x => supportingFiles.Contains(x.FileName) && x.FR_FileInfo_DataFiles.Any(z => z.DataFileID == dataItemId)
            && x.TenantId == tenantId && x.TeamspaceId == teamspaceId && x.IsLatest == true && x.State == (int)DataItemStateEnt.New).Select(b => new SupportingDocumentWithFileEnt
            {
                FileContent = b.FR_FileBlob_SupportingDocuments.FileContent,
                Title = b.FileName

            });

            // The projection runs in SQL and reads only the content and the file name. When
            // nothing matches, the result is an empty list.
            return await supportingFileInfo.ToListAsync();
        }
        public async Task<object> GetSolutionSupportingDocument(string SupportingDocumentname, Guid fileId)
        {

            // Only the latest version in the New state counts, and the document must be linked
            // to the given data file.
            var supportingFileInfo = context.FR_FileInfo_SupportingDocuments.Where(x => x.FileName == SupportingDocumentname && x.FR_FileInfo_DataFiles.Any(z => z.DataFileID == fileId) && x.IsLatest == true && x.State == (int)DataItemStateEnt.New).Select(b => new SupportingDocumentWithFileEnt
            {
                FileContent = b.FR_FileBlob_SupportingDocuments.FileContent

            });
            // With no ordering, if several documents match, the one returned is not fixed. When
            // none match, the result is null.
            return await supportingFileInfo.FirstOrDefaultAsync();
        }
        public async Task<object> GetSolutionSupportingDocumentByFileId(List<Guid> fileId)
        {
            // Contains becomes an SQL IN list. IDs with no matching document are left out of the
            // result.
            var supportingFileInfo = context.FR_FileInfo_SupportingDocuments.Where(x => fileId.Contains(x.SupportingDocumentID))
            .Select(b => new SupportingDocumentWithFileEnt
            {
                FileName = b.FileName,
                FileContent = b.FR_FileBlob_SupportingDocuments.FileContent
            });
            return await supportingFileInfo.ToListAsync();
        }
        public async Task<bool> ValidateDeleteItem(string ids, int ItemLevel)
        {
            // This output parameter is read after the procedure has run. Its smallint value
            // becomes the method's result.
            var allowdelete = new SqlParameter()
            {
                ParameterName = "CannotbeDeleted ",
                SqlDbType = SqlDbType.SmallInt,
                Direction = ParameterDirection.Output
            };
            var SqlLogs = new SqlParameter()
            {
                ParameterName = "Logs  ",
                SqlDbType = SqlDbType.VarChar,
                Size = -1,
                Direction = ParameterDirection.Output
            };
            // The ids string goes to the procedure as a single value, and ItemLevel is passed as
            // the object type.
            var result = await context.Database.ExecuteSqlCommandAsync("exec CheckIfObjectCanBeDeleted  @ObjectId, @ObjectType,@CannotbeDeleted OUT,@Logs OUT", new SqlParameter("@ObjectId", ids), new SqlParameter("@ObjectType", ItemLevel), allowdelete, SqlLogs);
            // Any nonzero output gives true: 1 becomes true and 0 becomes false.
            return Convert.ToBoolean(allowdelete.Value);
        }
        public async Task<bool> MarkForDeletion(List<Guid> DataFileIds)
        {
            // The matching files are loaded first so their State can be set on tracked entities.
            // Duplicate IDs load each file only once.
            List<FR_FileInfo_DataFiles> DataFiles = await context.FR_FileInfo_DataFiles.Where(f => DataFileIds.Contains(f.DataFileID)).ToListAsync();
            DataFiles.ForEach(a => a.State = (int)DataItemStateEnt.ToBeDeleted);
            // True is returned even when no ID matched, and the state change waits until the
            // context is saved.
            return true;
        }

    }
}
