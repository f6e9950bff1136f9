/*
 * Reads and deletes input file records through the shared database context from the base
 * repository. Deletion removes the attached blob and the info record together. The single-record
 * lookup calls a stored procedure on the context's own connection, joins any running transaction,
 * and reads two result sets in order: access rows first, then file data. The access-filtered query
 * builds a deferred LINQ expression that keeps records the user created or records whose store
 * grants the user the given mask.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// Repository for input file records; "context" is the context from the base Repository and is used
    /// for every query and removal here.
    /// </summary>
    public class FileInfoInputFileRepository : Repository<FR_FileInfo_InputFiles>, IFileInfoInputFileRepository
    {
        public FileInfoInputFileRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }

        /// <summary>
        /// Marks the linked blob and then the info record for removal. Nothing is written until the
        /// context saves, and the method returns true in every case.
        /// </summary>
        public bool DeleteCascading(FR_FileInfo_InputFiles entity)
        {
            context.FR_FileBlob_InputFiles.Remove(entity.FR_FileBlob_InputFiles);
            context.FR_FileInfo_InputFiles.Remove(entity);
            return true;
        }

        public InputFileProjectionEnt GetInputFileById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid InputFileId, Guid UserId, long Mask,ref int Acesss)
        {
            InputFileProjectionEnt inputFileEnt = null;
            var sqlConnection = context.Database.Connection;
            var bulkCommand = sqlConnection.CreateCommand();
            // When a transaction is already running, the command must join its underlying
            // transaction and the connection is left as the context holds it. This method opens
            // and closes the connection itself only when no transaction is running.
            bool ownsConnection = !IsTransactionRunning();
            if (!ownsConnection)
                bulkCommand.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

            bulkCommand.CommandText = "[GetInputFileById]";
            bulkCommand.CommandType = CommandType.StoredProcedure;

            DbParameter param = bulkCommand.CreateParameter();
            param.ParameterName = "@tenantId";
            param.DbType = DbType.Guid;
            param.Direction = ParameterDirection.Input;
            param.Value = tenantId;
            bulkCommand.Parameters.Add(param);
            param = bulkCommand.CreateParameter();
            param.ParameterName = "@teamspaceId";
            param.DbType = DbType.Guid;
            param.Direction = ParameterDirection.Input;
            param.Value = teamspaceId;
            bulkCommand.Parameters.Add(param);
            param = bulkCommand.CreateParameter();
            param.ParameterName = "@StoreId";
            param.DbType = DbType.Guid;
            param.Direction = ParameterDirection.Input;
            param.Value = StoreId;
            bulkCommand.Parameters.Add(param);
            param = bulkCommand.CreateParameter();
            param.ParameterName = "@inputfileId";
            param.DbType = DbType.Guid;
            param.Direction = ParameterDirection.Input;
            param.Value = InputFileId;
            bulkCommand.Parameters.Add(param);
            param = bulkCommand.CreateParameter();
            param.ParameterName = "@userId";
            param.DbType = DbType.Guid;
            param.Direction = ParameterDirection.Input;
            param.Value = UserId;
            bulkCommand.Parameters.Add(param);
            param = bulkCommand.CreateParameter();
            param.ParameterName = "@mask";
            param.DbType = DbType.Int64;
            param.Direction = ParameterDirection.Input;
            param.Value = Mask;
            bulkCommand.Parameters.Add(param);
            try
            {
                if (ownsConnection && sqlConnection.State != ConnectionState.Open)
                    sqlConnection.Open();
                var r = bulkCommand.ExecuteReader();
                // The first result set holds the user's access rows for this store and mask. It
                // must be read before NextResult moves the reader on to the file rows.
                List<DataTemplateUserAccessEnt> ab = ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this.context).ObjectContext.Translate<DataTemplateUserAccessEnt>(r).ToList();
                r.NextResult();
                // With no access rows the caller gets null, and Acesss keeps whatever value was
                // passed in.
                if(ab.Count()==0)
                {
                    r.Close();
                    return inputFileEnt;
                }
                // Acesss is set to 1 as soon as access rows exist, even if the file result set
                // that follows is empty.
                Acesss = 1;
                List<InputFileWithFileEnt> inputFileWithFileEnts = ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this.context).ObjectContext.Translate<InputFileWithFileEnt>(r).ToList();
                r.NextResult();

                r.Close();

                if (ownsConnection && sqlConnection.State != ConnectionState.Closed)
                    sqlConnection.Close();

                if (inputFileWithFileEnts != null)
                {
                    inputFileEnt = new InputFileProjectionEnt();
                    // With no file rows, a projection is still returned but its InputFile is null.
                    inputFileEnt.InputFile = inputFileWithFileEnts.FirstOrDefault();
                }
                return inputFileEnt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on both the normal and the exception path, so a connection this method
                // opened is closed either way. The state check skips a connection that is already
                // closed.
                if (ownsConnection && sqlConnection.State != ConnectionState.Closed)
                    sqlConnection.Close();
            }

        }

        public IQueryable<FR_FileInfo_InputFiles> GetByAccess(Expression<Func<FR_FileInfo_InputFiles, bool>> condition, Guid UserId, long Mask, Guid StoreId)
        {
            // Starts from the whole entity set; the optional caller condition and the access
            // filter are both appended as Where clauses, so they combine with AND.
            IQueryable<FR_FileInfo_InputFiles> query = context.Set<FR_FileInfo_InputFiles>();
            // With a null condition only the access filter is applied.
            if (condition != null)
            {
                query = query.Where(condition);
            }
            // A record passes if the user created it, or if the store's library, joined on SSID to
            // a permission detail with this user and this exact mask, yields a row. The subquery
            // gives 1 for a match and the default 0 otherwise. Nothing runs until the caller
            // enumerates the query.
            query = query
                .Where(x => x.CreatedBy == UserId
                    || 1 == context.FrLibraries.Where(m => m.id == StoreId)
                        .Join(context.UserPermissionMaskDetails.Where(y => y.UserId == UserId && y.Mask == Mask),
                            library => library.SSID,
                            detail => detail.SSID,
                            (library, detail) => 1)
                        .FirstOrDefault())
                .Select(inputFile => inputFile)
                .AsQueryable();
            return query;
        }
    }
}
