/*
 * Manages supporting document records: removing a record with its blob, loading one document
 * through a stored procedure, and filtering the set with a store permission check. The load also
 * passes a user and mask, and the procedure answers with an access result set ahead of the
 * document. An empty access set ends the call with null and leaves the ref flag as the caller set
 * it. Otherwise the flag becomes 1 and the document is read. A running transaction is joined;
 * otherwise the connection is opened and closed within the call.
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
    public class FileInfoSupportingDocumentRepository : Repository<FR_FileInfo_SupportingDocuments>, IFileInfoSupportingDocumentRepository
    {
        public FileInfoSupportingDocumentRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {
        }

        /// <summary>
        /// Both rows are only marked deleted in the context and are written when the context saves.
        /// True is returned on every path that completes.
        /// </summary>
        public bool DeleteCascading(FR_FileInfo_SupportingDocuments entity)
        {
            _context.FR_FileBlob_SupportingDocuments.Remove(entity.FR_FileBlob_SupportingDocuments);
            _context.FR_FileInfo_SupportingDocuments.Remove(entity);
            return true;
        }

        public SupportingDocumentProjectionEnt GetSupportingDocumentById(
           System.Guid tenantId,
           System.Guid teamspaceId,
           System.Guid StoreId,
           System.Guid SupportingDocumentId, System.Guid UserId, long Mask,
           ref int Acesss)
        {

            SupportingDocumentProjectionEnt SupportingDocumentObj = null;

            var command = _context.Database.Connection.CreateCommand();

            // With a transaction running, the command is enlisted in it and the connection's state
            // is not touched.
            var commandNeedsOwnTransaction = !IsTransactionRunning();
            if (!commandNeedsOwnTransaction)
                command.Transaction = _context.Database.CurrentTransaction.UnderlyingTransaction;

            command.CommandText = "[GetSupportingDocumentById]";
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

            var supportingdocumentIdParam = command.CreateParameter();
            supportingdocumentIdParam.ParameterName = "@supportingdocumentId";
            supportingdocumentIdParam.DbType = DbType.Guid;
            supportingdocumentIdParam.Direction = ParameterDirection.Input;
            supportingdocumentIdParam.Value = SupportingDocumentId;
            command.Parameters.Add(supportingdocumentIdParam);



            // User and mask go to the procedure, which decides what the access result set
            // contains.
            var UserIdparam = command.CreateParameter();
            UserIdparam.ParameterName = "@userId";
            UserIdparam.DbType = DbType.Guid;
            UserIdparam.Direction = ParameterDirection.Input;
            UserIdparam.Value = UserId;
            command.Parameters.Add(UserIdparam);

            var maskIdparam = command.CreateParameter();
            maskIdparam.ParameterName = "@mask";
            maskIdparam.DbType = DbType.Int64;
            maskIdparam.Direction = ParameterDirection.Input;
            maskIdparam.Value = Mask;
            command.Parameters.Add(maskIdparam);


            // Declared outside try so that finally can close the reader after the early return or
            // an exception.
            System.Data.Common.DbDataReader reader = null;
            try
            {

                if (commandNeedsOwnTransaction && _context.Database.Connection.State != System.Data.ConnectionState.Open)
                    _context.Database.Connection.Open();

                reader = command.ExecuteReader();
                List<DataTemplateUserAccessEnt> access = ((IObjectContextAdapter)_context).ObjectContext.Translate<DataTemplateUserAccessEnt>(reader).ToList();
                reader.NextResult();


                // Any access row counts as access. With none, null is returned while the reader is
                // still open, and finally closes it and the connection.
                if (access.Count() == 0)
                {
                    return SupportingDocumentObj;
                }
                else
                {
                    // Acesss is only ever set to 1 here and never reset, so callers must
                    // initialise it to read a denial.
                    Acesss = 1;
                }


                // Document rows form the second result set and are read only after access was
                // granted.
                List<SupportingDocumentWithFileEnt> SupportingDocument = ((IObjectContextAdapter)_context).ObjectContext.Translate<SupportingDocumentWithFileEnt>(reader).ToList();
                reader.NextResult();

                reader.Close();

                if (commandNeedsOwnTransaction && _context.Database.Connection.State != System.Data.ConnectionState.Closed)
                    _context.Database.Connection.Close();



                // ToList never yields null. Once access is granted a projection is always
                // returned, and its SupportingDocument is null when no document row came back.
                if (SupportingDocument != null)
                {
                    SupportingDocumentObj = new SupportingDocumentProjectionEnt();
                    SupportingDocumentObj.SupportingDocument = SupportingDocument.FirstOrDefault();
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
                // Closes the reader on the early return and the error paths; on the normal path it
                // was already closed in try.
                if (reader != null)
                    reader.Close();
                if (commandNeedsOwnTransaction && _context.Database.Connection.State != System.Data.ConnectionState.Closed)
                    _context.Database.Connection.Close();
            }

            return SupportingDocumentObj;

        }

        /// <summary>
        /// A null condition applies the permission filter alone.
        /// </summary>
        public IQueryable<FR_FileInfo_SupportingDocuments> GetByAccess(
Expression<System.Func<FR_FileInfo_SupportingDocuments, bool>> condition, System.Guid UserId, long Mask, System.Guid StoreId


)
        {
            IQueryable<FR_FileInfo_SupportingDocuments> query = _context.Set<FR_FileInfo_SupportingDocuments>();
            if (condition != null)
            {
                query = query.Where(condition);
            }
            // The predicate ignores the row, so the whole set passes or none does. It passes only
            // when the store's library and a permission row for this user with exactly this mask
            // value share an SSID, making the join yield 1. With no match, FirstOrDefault returns
            // 0 and the result is empty. The identity Select changes nothing.
            query = query.Select(FR_FileInfo_SupportingDocuments => FR_FileInfo_SupportingDocuments).Where(x => 1 == _context.FrLibraries.Where(m => m.id == StoreId).Join(_context.UserPermissionMaskDetails.Where(y => y.UserId == UserId && y.Mask == Mask),
 FrLibrary => FrLibrary.SSID, UserPermissionMaskDetails => UserPermissionMaskDetails.SSID, (FrLibrary, UserPermissionMaskDetails) => 1).FirstOrDefault()).AsQueryable();
            return query;

        }
    }
}
