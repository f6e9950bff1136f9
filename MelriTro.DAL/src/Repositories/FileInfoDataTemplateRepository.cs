/*
 * Manages data template file records: removing a record together with its blob, loading one
 * template through a stored procedure, and filtering the set with a store permission check.
 * GetDataTemplateById runs ADO.NET directly on the context's connection and maps the results
 * through the object context. It therefore shares the connection, and any open transaction, with
 * the rest of the context. GetByAccess only builds a deferred query, which runs when the caller
 * enumerates it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;

using System.Data.Entity;

namespace MelriTro.DAL.Repositories
{
    public class FileInfoDataTemplateRepository : Repository<FR_FileInfo_DataTemplates>, IFileInfoDataTemplateRepository
    {
        public FileInfoDataTemplateRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {
        }

        /// <summary>
        /// Marks the linked blob row and the info row as deleted in the context. Nothing reaches
        /// the database until the context saves, and true is returned on every path that completes.
        /// </summary>
        public bool DeleteCascading(FR_FileInfo_DataTemplates entity)
        {
            _context.FR_FileBlob_DataTemplates.Remove(entity.FR_FileBlob_DataTemplates);
            _context.FR_FileInfo_DataTemplates.Remove(entity);
            return true;
        }

        public DataTemplateProjectionEnt GetDataTemplateById(
           System.Guid tenantId,
           System.Guid teamspaceId,
           System.Guid StoreId,
           System.Guid DataTemplateId)
        {

            DataTemplateProjectionEnt DataTemplateObj = null;

            var command = _context.Database.Connection.CreateCommand();

            // When a transaction is running, the command joins it and the connection is left
            // alone. Otherwise this method opens the connection if needed and closes it
            // afterwards.
            var commandNeedsOwnTransaction = !IsTransactionRunning();
            if (!commandNeedsOwnTransaction)
                command.Transaction = _context.Database.CurrentTransaction.UnderlyingTransaction;

            command.CommandText = "[GetDataTemplateById]";
            command.CommandType = CommandType.StoredProcedure;


            var tenantIdParam = command.CreateParameter();
            tenantIdParam.ParameterName = "@tenantId";
            tenantIdParam.DbType = DbType.Guid;
            tenantIdParam.Direction = ParameterDirection.Input;
            tenantIdParam.Value = tenantId;
            command.Parameters.Add(tenantIdParam);

            var teamspaceIdParam = command.CreateParameter();
            teamspaceIdParam.ParameterName = "@teamspaceId";
            teamspaceIdParam.DbType = DbType.Guid;
            teamspaceIdParam.Direction = ParameterDirection.Input;
            teamspaceIdParam.Value = teamspaceId;
            command.Parameters.Add(teamspaceIdParam);

            var StoreIdParam = command.CreateParameter();
            StoreIdParam.ParameterName = "@StoreId";
            StoreIdParam.DbType = DbType.Guid;
            StoreIdParam.Direction = ParameterDirection.Input;
            StoreIdParam.Value = StoreId;
            command.Parameters.Add(StoreIdParam);

            var datatemplateIdParam = command.CreateParameter();
            datatemplateIdParam.ParameterName = "@datatemplateId";
            datatemplateIdParam.DbType = DbType.Guid;
            datatemplateIdParam.Direction = ParameterDirection.Input;
            datatemplateIdParam.Value = DataTemplateId;
            command.Parameters.Add(datatemplateIdParam);


            try
            {

                if (commandNeedsOwnTransaction && _context.Database.Connection.State != System.Data.ConnectionState.Open)
                    _context.Database.Connection.Open();

                var reader = command.ExecuteReader();

                // Result sets are read in the order the procedure returns them: templates first,
                // then script items. Each set is fully translated before NextResult moves past it.
                List<DataTemplateWithFileEnt> DataTemplate = ((IObjectContextAdapter)_context).ObjectContext.Translate<DataTemplateWithFileEnt>(reader).ToList();
                reader.NextResult();

                List<ScriptFileListItemEnt> warningMessages = ((IObjectContextAdapter)_context).ObjectContext.Translate<ScriptFileListItemEnt>(reader).ToList();
                reader.NextResult();



                reader.Close();


                // Only the first script item is kept, and only on the first template. Further rows
                // are dropped, and with no template row the script item is discarded too.
                var firstDataTemplate = DataTemplate.FirstOrDefault();
                if (firstDataTemplate != null)
                    firstDataTemplate.ScriptInfo = warningMessages.FirstOrDefault();


                if (commandNeedsOwnTransaction && _context.Database.Connection.State != System.Data.ConnectionState.Closed)
                    _context.Database.Connection.Close();



                // ToList never yields null, so a projection comes back even when no row matched,
                // with a null DataTemplateFile.
                if (DataTemplate != null)
                {
                    DataTemplateObj = new DataTemplateProjectionEnt();

                    DataTemplateObj.DataTemplateFile = DataTemplate.FirstOrDefault();
                }



            }
            catch (System.Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message, not the
                // original exception type.
                throw new System.Exception(ex.Message);
            }
            finally
            {
                // On the error path the connection is closed here; after the close inside try, the
                // state check skips it.
                if (commandNeedsOwnTransaction && _context.Database.Connection.State != System.Data.ConnectionState.Closed)
                    _context.Database.Connection.Close();
            }

            return DataTemplateObj;

        }

        /// <summary>
        /// A null condition applies the access check alone.
        /// </summary>
        public IQueryable<FR_FileInfo_DataTemplates> GetByAccess(
Expression<System.Func<FR_FileInfo_DataTemplates, bool>> condition, System.Guid UserId, long Mask, System.Guid StoreId


)
        {
            IQueryable<FR_FileInfo_DataTemplates> query = _context.Set<FR_FileInfo_DataTemplates>();
            if (condition != null)
            {
                query = query.Where(condition);
            }
            // The predicate ignores x, so it passes every row or none. The join yields 1 when the
            // store's library and a permission row for this user with exactly this mask share an
            // SSID; otherwise FirstOrDefault gives 0. For example, a user whose only mask row
            // holds another value gets an empty result.
            query = query.Select(FR_FileInfo_DataTemplates => FR_FileInfo_DataTemplates).Where(x => 1 == _context.FrLibraries.Where(m => m.id == StoreId).Join(_context.UserPermissionMaskDetails.Where(y => y.UserId == UserId && y.Mask == Mask),
 FrLibrary => FrLibrary.SSID, UserPermissionMaskDetails => UserPermissionMaskDetails.SSID, (FrLibrary, UserPermissionMaskDetails) => 1).FirstOrDefault()).AsQueryable();
            return query;

        }
    }
}
