/*
 * Reads file data-dictionary records on behalf of a user, in two ways. GetDataDictionaryByName
 * runs a stored procedure on the context's own connection and maps its first result set to access
 * rows and its second to dictionary rows. GetByAccess builds a deferred LINQ query instead.
 * Because the raw command shares the context's connection, it joins an open context transaction
 * and leaves the connection alone in that case; otherwise it opens and closes the connection
 * itself.
 */
namespace MelriTro.DAL.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Linq.Expressions;
    using MelriTro.DAL;
    using MelriTro.DAL.Entities;

    /// <summary>
    /// File Info Data Dictionary Repository class
    /// </summary>
    public class FileInfoDataDictionaryRepository : Repository<FR_FileInfo_DataDictionary>, IFileInfoDataDictionaryRepository
    {
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="finxDbContext">context</param>
        public FileInfoDataDictionaryRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }

        /// <summary>
        /// Get data dictionary by name
        /// </summary>
        /// <param name="tenantId">tenantId</param>
        /// <param name="teamspaceId">teamspaceId</param>      
        /// <param name="UserId">UserId</param>
        /// <param name="FileName">FileName</param>
        /// <param name="Mask">Mask</param>
        /// <param name="Acesss">Acesss</param>
        /// <returns>datadictionary</returns>
        public DataDictionaryProjectionEnt GetDataDictionaryByName(Guid tenantId, Guid teamspaceId, Guid UserId, string FileName, long Mask, ref int Acesss)
        {
            DataDictionaryProjectionEnt dataDictionaryEnt = null;
            DbCommand dbCmd = context.Database.Connection.CreateCommand();
            // TranAct is true when no context transaction is running, and it decides whether this
            // method manages the connection's open and close.
            bool TranAct = IsTransactionRunning() == false ? true : false;
            if (!TranAct)
                dbCmd.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;
            dbCmd.CommandText = "[GetDataDictionaryByName]";
            dbCmd.CommandType = System.Data.CommandType.StoredProcedure;

            //Input parameters
            DbParameter tenantIdParameter = dbCmd.CreateParameter();
            tenantIdParameter.ParameterName = "@tenantId";
            tenantIdParameter.DbType = System.Data.DbType.Guid;
            tenantIdParameter.Direction = System.Data.ParameterDirection.Input;
            tenantIdParameter.Value = tenantId;
            dbCmd.Parameters.Add(tenantIdParameter);

            DbParameter teamspaceIdParameter = dbCmd.CreateParameter();
            teamspaceIdParameter.ParameterName = "@teamspaceId";
            teamspaceIdParameter.DbType = System.Data.DbType.Guid;
            teamspaceIdParameter.Direction = System.Data.ParameterDirection.Input;
            teamspaceIdParameter.Value = teamspaceId;
            dbCmd.Parameters.Add(teamspaceIdParameter);

            DbParameter userIdParameter = dbCmd.CreateParameter();
            userIdParameter.ParameterName = "@userId";
            userIdParameter.DbType = System.Data.DbType.Guid;
            userIdParameter.Direction = System.Data.ParameterDirection.Input;
            userIdParameter.Value = UserId;
            dbCmd.Parameters.Add(userIdParameter);

            DbParameter filenameParameter = dbCmd.CreateParameter();
            filenameParameter.ParameterName = "@filename";
            filenameParameter.DbType = System.Data.DbType.String;
            filenameParameter.Direction = System.Data.ParameterDirection.Input;
            filenameParameter.Value = FileName;
            dbCmd.Parameters.Add(filenameParameter);

            DbParameter maskParameter = dbCmd.CreateParameter();
            maskParameter.ParameterName = "@mask";
            maskParameter.DbType = System.Data.DbType.Int64;
            maskParameter.Direction = System.Data.ParameterDirection.Input;
            maskParameter.Value = Mask;
            dbCmd.Parameters.Add(maskParameter);

            DbDataReader reader = null;
            try
            {
                // The connection is opened here only when this method owns it; if it is already
                // open, it is used as is.
                if (TranAct && context.Database.Connection.State != System.Data.ConnectionState.Open)
                    context.Database.Connection.Open();
                reader = dbCmd.ExecuteReader();

                // The access rows are fully materialized with ToList before NextResult moves the
                // reader on, because Translate reads from the reader's current result set.
                List<DataDictionaryUserAccessEnt> userAccessEnt = ((IObjectContextAdapter)context).ObjectContext.Translate<DataDictionaryUserAccessEnt>(reader).ToList();
                
                reader.NextResult();

                // If the user has no access rows, the method returns null and leaves Acesss
                // unchanged, so callers should give it a starting value. The finally block still
                // disposes the reader and command.
                if(userAccessEnt.Count() == 0)
                {
                    return dataDictionaryEnt;
                }
                else
                {
                    // Acesss is only ever set to 1 here, as soon as at least one access row
                    // exists, even if no dictionary row follows.
                    Acesss = 1;
                }
                
                List<DataDictionaryWithFileEnt> dictionaryFiles = ((IObjectContextAdapter)context).ObjectContext.Translate<DataDictionaryWithFileEnt>(reader).ToList();
                reader.NextResult();
                // The reader is closed before the connection, so the connection can be released
                // while the dictionary list is turned into the result.
                reader.Close();
                if (TranAct && context.Database.Connection.State != System.Data.ConnectionState.Closed)
                    context.Database.Connection.Close();

                if (dictionaryFiles != null)
                {
                    dataDictionaryEnt = new DataDictionaryProjectionEnt();
                    // Only the first dictionary row is kept. With an empty second result set,
                    // DataDictionary is null, but a projection object is still returned.
                    dataDictionaryEnt.DataDictionary = dictionaryFiles.FirstOrDefault();
                }

                return dataDictionaryEnt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
                dbCmd.Dispose();
                // Repeats the close for the early-return and exception paths; the state check
                // skips it when the connection was already closed above.
                if (TranAct && context.Database.Connection.State != System.Data.ConnectionState.Closed)
                    context.Database.Connection.Close();
            }
        }

        /// <summary>
        /// Get file by access
        /// </summary>
        /// <param name="condition">lambda expression</param>
        /// <param name="UserId">UserId</param>
        /// <param name="Mask">Mask</param>
        /// <returns>File info</returns>
        public IQueryable<FR_FileInfo_DataDictionary> GetByAccess(Expression<Func<FR_FileInfo_DataDictionary, bool>> condition, Guid UserId, long Mask)
        {
            // Nothing runs against the database here; the query executes only when the caller
            // enumerates the result.
            IQueryable<FR_FileInfo_DataDictionary> files = context.Set<FR_FileInfo_DataDictionary>();
            if (condition != null)
            {
                // A null condition means no pre-filter, so every row is then subject only to the
                // access rule below.
                files = files.Where(condition);
            }
            // A row passes if the user created it, or if its StoreId is a library whose SSID
            // matches a permission-mask row for this user with exactly this Mask. For example,
            // Mask 4 matches only stored masks equal to 4, with no bitwise test.
            files = files
                  .Where(x =>
                      x.CreatedBy == UserId || (from UPMD in context.UserPermissionMaskDetails
                                                join FrLib in context.FrLibraries on UPMD.SSID equals FrLib.SSID
                                                where UPMD.UserId == UserId && UPMD.Mask == Mask && FrLib.id == x.StoreId
                                                select FrLib).Any());
            return files;
        }
    }
}
