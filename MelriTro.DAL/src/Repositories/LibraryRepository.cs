namespace MelriTro.DAL.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Entities;
    using Entities.UG;
    using global::MelriTro.DAL;
    using Newtonsoft.Json.Linq;

    /// <summary> Library Repository provides methods for CRUD operation on Library repository. </summary>
    public class LibraryRepository : Repository<FrLibrary>, ILibraryRepository
    {
        /// <summary> Initializes a new instance of the <see cref="LibraryRepository" /> class. </summary>
        /// <param name="finxDbContext"> The finx database context. </param>
        public LibraryRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {
        }

        /// <summary> Counts the libraries matching the specified condition. </summary>
        /// <param name="condition"> The condition. </param>
        /// <returns> The number of matching libraries. </returns>
        public async Task<int> IfExists(Expression<Func<FrLibrary, bool>> condition)
        {
            // The count runs in the database; a null condition is not guarded here, unlike the
            // query methods below.
            return await this.context.FrLibraries.Where(condition).CountAsync();
        }

        /// <summary> Get Library by library User ID and mask.  </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="UserId">User Id.</param>
        /// <param name="Mask">The library mask.</param>
        /// <returns> The libraries accessible with the given user and mask. </returns>
        public IQueryable<FrLibrary> GetByAccess(Expression<Func<FrLibrary, bool>> condition, Guid UserId, long Mask)
        {
            // With a null condition the whole library set is returned, with no user or mask filter
            // applied.
            IQueryable<FrLibrary> query = this.context.Set<FrLibrary>();
            if (condition != null)
            {
                // The join keeps only libraries whose SSID has a permission row for this exact
                // user and mask; a library with several such rows would appear once per row.
                query = this.context.FrLibraries.Where(condition).Join(this.context.UserPermissionMaskDetails.Where(y => y.UserId == UserId && y.Mask == Mask), FrLibrary => FrLibrary.SSID, UserPermissionMaskDetails => UserPermissionMaskDetails.SSID, (FrLibrary, UserPermissionMaskDetails) => FrLibrary).AsQueryable();
            }

            return query;
        }

        /// <summary> Get all permissions for given library. </summary>
        /// <param name="condition">The condition.</param>
        /// <returns> The matching group role entries. </returns>
        public IQueryable<GroupRoleView> GetLibraryGroupPermissions(Expression<Func<GroupRoleView, bool>> condition)
        {
            // A null condition yields every group role entry rather than none.
            IQueryable<GroupRoleView> query = this.context.Set<GroupRoleView>();
            if (condition != null)
            {
                query = this.context.GroupRoleView.Where(condition).Select(GroupRoleView => GroupRoleView).AsQueryable();
            }

            return query;
        }

        /// <summary>Create a DataFileLibraryView.</summary>
        /// <param name="StoreId">The Library identifier.</param>
        /// <param name="properties">Config for dynamic views.</param>
        /// <returns> Always <c>true</c>. </returns>
        public async Task<bool> CreateDataFileLibraryView(Guid StoreId, JObject properties)
        {
            // Hyphens are removed so the store id forms a single identifier, one view per store.
            string DataFileViewName = "DataFileView_" + StoreId.ToString().Replace("-", string.Empty);
            string DynamicProperties = null;
            // The view is created only when no object of that name exists, so a later call with
            // different properties leaves the first definition in place.
            string completeQuery = "IF OBJECT_ID('{0}') IS NULL BEGIN EXECUTE ( 'Create {1} ') End ";

            string CrossQuery = null;
            // Quotes around the store id are doubled because the whole statement is nested inside
            // the EXECUTE string literal.
            string CreateViewQuery = " view {0} as SELECT DF.[RefId2], DF.[DataFileID],DF.[State],DF.[Version],DF.[CreatedBy],DF.[CreatedDate],DF.[LockedBy],DF.[ModifiedBy],DF.[ModifiedDate],DF.[IsLatest],DF.[Status],DF.[Locked],DF.[FileName] as Title,DF.[FileID],DF.[StoreId],DF.[TenantId],DF.[FileExtension],DF.[PropPromotionValues],createdby.DisplayName as CreatedByDisplayName, modifiedby.DisplayName as ModifiedByDisplayName, lockedby.FirstName as LockedbyFirstName,lockedby.LastName as LockedByLastName {1} from FR_FileInfo_DataFiles DF join[user] createdby on createdby.UserId = DF.CreatedBy join[user] modifiedby on modifiedby.UserId = DF.ModifiedBy left join[user] lockedby on lockedby.UserId = DF.LockedBy {2} where StoreId =''{3}'' and IsLatest = 1";

            if (properties != null)
            {
                // Each property becomes a column read from the JSON in PropPromotionValues; OUTER
                // APPLY keeps files that lack the JSON.
                CrossQuery = "OUTER APPLY OPENJSON(PropPromotionValues) WITH( ";
                foreach (JToken x in properties.Children())
                {
                    JProperty y = (JProperty)x;
                    // Closing brackets are doubled for the bracketed identifier and quotes are
                    // doubled for the EXECUTE literal, so a name like a]b becomes [a]]b].
                    string name = "[" + y.Name.Replace("]", "]]").Replace("'", "''") + "]";
                    DynamicProperties = DynamicProperties + ", Prop." + name;
                    // Every column ends with a comma, and the last one is removed after the loop.
                    CrossQuery = CrossQuery + name + " " + GetColumnType(y) + " ,";
                }

                // An empty properties object leaves "WITH( ) Prop", which the server rejects when
                // the statement runs.
                CrossQuery = CrossQuery.TrimEnd(new char[] { ',' });
                CrossQuery += " ) Prop  ";
            }

            // The store id is a Guid, so its text holds only hex digits and hyphens.
            await this.context.Database.ExecuteSqlCommandAsync(string.Format(completeQuery, DataFileViewName, string.Format(CreateViewQuery, DataFileViewName, DynamicProperties, CrossQuery, StoreId.ToString())));

            return true;
        }

        private static string GetColumnType(JProperty property)
        {
            // The property value is the column type text, such as nvarchar(100) or nvarchar(max)
            // as json.
            string type = property.Value.ToString();
            // Only a type name with an optional size or precision and an optional "as json" suffix
            // passes; anything else could break out of the generated SQL.
            if (!Regex.IsMatch(type, @"^\s*[A-Za-z][A-Za-z0-9_]*(\s*\(\s*(\d+|max)\s*(,\s*\d+\s*)?\))?(\s+as\s+json)?\s*$", RegexOptions.IgnoreCase))
            {
                throw new ArgumentException("Unsupported column type for property '" + property.Name + "'.", nameof(property));
            }

            return type;
        }

        /// <summary> Save Library. </summary>
        /// <param name="lib">The Library.</param>
        /// <returns> The created library. </returns>
        public async Task<FrLibrary> SaveLibraryAsync(FrLibrary lib)
        {
            // The procedure must return at most one row; SingleOrDefault throws on more and gives
            // null on none.
            FrLibrary query = this.context.Database.SqlQuery<FrLibrary>(
                "exec CreateLibrary  @TenantId, @TeamSpaceId, @Name, @Description, @Type,@Versioning, @WorkflowType,@CreatedBy",
                new SqlParameter("@TenantId", lib.TenantId),
                new SqlParameter("@TeamSpaceId", lib.TeamspaceId),
                new SqlParameter("@Name", lib.Name),
                new SqlParameter("@Description", lib.Description),
                new SqlParameter("@Type", lib.Type),
                new SqlParameter("@Versioning", lib.Versioning),
                new SqlParameter("@WorkflowType", lib.WorkflowType),
                new SqlParameter("@CreatedBy", lib.CreatedBy)).SingleOrDefault();
            // The query above runs synchronously, so this wrapper adds no asynchrony.
            return await Task.FromResult(query);
        }

        /// <summary> Get Library Permission. </summary>
        /// <param name="lib">The library.</param>
        /// <returns> The library and solution permissions grouped by role. </returns>
        public async Task<List<PermissionGrouping>> GetLibraryPermissions(FrLibrary lib)
        {
            List<PermissionGrouping> LibraryPermission = new List<PermissionGrouping>();
            // Library permissions come from the library SSID and leave out the Viewer role.
            LibraryPermission = await this.context.LibraySolutionPermissionEntities.Where(x => x.SSID == lib.SSID && x.SSID != null && x.RoleCodeName != "Viewer").GroupBy(db => db.RoleCodeName).Select(dbrole => new PermissionGrouping { RoleCodeName = dbrole.Key, PermissionMode = "Library", Groups = dbrole.Select(x => new AllowedGroup { Name = x.Name, GroupId = x.GroupId }).ToList() }).ToListAsync();
            List<PermissionGrouping> SolutionPermission = new List<PermissionGrouping>();
            // Solution permissions come from ChildSSID and leave out the Owner role, then are
            // appended after the library groups.
            SolutionPermission = await this.context.LibraySolutionPermissionEntities.Where(x => x.SSID == lib.ChildSSID && x.SSID != null && x.RoleCodeName != "Owner").GroupBy(db => db.RoleCodeName).Select(dbrole => new PermissionGrouping { RoleCodeName = dbrole.Key, PermissionMode = "Solution", Groups = dbrole.Select(x => new AllowedGroup { Name = x.Name, GroupId = x.GroupId }).ToList() }).ToListAsync();
            LibraryPermission.AddRange(SolutionPermission);
            return LibraryPermission;
        }

        /// <summary> Get Library with solution count. </summary>
        /// <param name="condition">The condition.</param>
        /// <returns> The matching libraries ordered by name. </returns>
        public IQueryable<LibrariesWithSolutionCount> GetLibraryWithSolutionCount(Expression<Func<LibrariesWithSolutionCount, bool>> condition)
        {
            IQueryable<LibrariesWithSolutionCount> query = this.context.Set<LibrariesWithSolutionCount>();
            if (condition != null)
            {
                query = this.context.LibrariesWithSolutionCount.Where(condition).AsQueryable().OrderBy(x => x.Name);
            }

            return query;
        }

        /// <summary> Method to validate whether an item(library/categroy/solution) can be deleted(soft). </summary>
        /// <param name="ids">item id.</param>
        /// <param name="ItemLevel">item type.</param>
        /// <returns> The value of the CannotbeDeleted output parameter. </returns>
        public async Task<bool> ValidateDeleteItem(string ids, int ItemLevel)
        {
            // The parameter names carry trailing spaces as written; matching against the
            // placeholders in the command depends on how the provider treats them.
            SqlParameter allowdelete = new SqlParameter()
            {
                ParameterName = "CannotbeDeleted ",
                SqlDbType = SqlDbType.SmallInt,
                Direction = ParameterDirection.Output,
            };
            SqlParameter SqlLogs = new SqlParameter()
            {
                ParameterName = "Logs  ",
                SqlDbType = SqlDbType.VarChar,
                Size = -1,
                Direction = ParameterDirection.Output,
            };
            // The Logs output is requested but not read.
            await this.context.Database.ExecuteSqlCommandAsync(
                "exec CheckIfObjectCanBeDeleted  @ObjectId, @ObjectType,@CannotbeDeleted OUT,@Logs OUT",
                new SqlParameter("@ObjectId", ids),
                new SqlParameter("@ObjectType", ItemLevel),
                allowdelete,
                SqlLogs);
            // A database NULL in the output becomes false through Convert.ToBoolean, and any
            // nonzero value becomes true.
            return Convert.ToBoolean(allowdelete.Value);
        }

        /// <summary> Method to mark libraries as inactive. </summary>
        /// <param name="LibraryIds">Libraries id.</param>
        /// <returns> Always <c>true</c>. </returns>
        public async Task<bool> MarkForDeletion(List<Guid> LibraryIds)
        {
            // Ids with no matching library are ignored, and an empty list changes nothing.
            List<FrLibrary> Libraries = await this.context.FrLibraries.Where(f => LibraryIds.Contains(f.id)).ToListAsync();
            // The state is changed only on tracked entities; nothing is saved here, so the caller
            // must save the context.
            Libraries.ForEach(a => a.State = (byte)Entities.Constants.State.InActive);
            return true;
        }
    }
}
