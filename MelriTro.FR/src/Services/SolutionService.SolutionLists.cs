/*
 * Builds the solution lists and lookups of a file library as queryable ScriptFileInfo results, and
 * stores new composer packages. Every list passes through the ToScriptFileInfo projection, so its
 * queries run only when the caller enumerates them. GetSolutionsAsync, GetSolutionsForSubmitAsync
 * and GetSolutionByNameAsync share Solutions, which reads the library's name and type once and
 * writes them into the projection through LibraryValues. The teamspace and version-history lists
 * take rows from their own repository queries and reuse the same projection.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// Solution row, its library and the user's favourite flag as the API model.
        /// </summary>
        private static readonly Expression<Func<ExcelTemplates, ScriptFileInfo>> ToScriptFileInfo = x => new ScriptFileInfo
        {
            FileId = x.scriptFiles.ScriptId, StoreId = x.scriptFiles.StoreId, TeamspaceId = x.scriptFiles.TeamspaceId, TenantId = x.scriptFiles.TenantId,
            Title = x.scriptFiles.FileName, Description = x.scriptFiles.Description, Comments = x.scriptFiles.Comments, Category = x.scriptFiles.Category,
            ScriptType = x.scriptFiles.ScriptType, Version = x.scriptFiles.Version, IsLatest = x.scriptFiles.IsLatest, Status = x.scriptFiles.Status, Locked = x.scriptFiles.Locked,
            CreatedBy = x.scriptFiles.CreatedBy ?? Guid.Empty, CreatedDate = x.scriptFiles.CreatedDate, ModifiedBy = x.scriptFiles.ModifiedBy, ModifiedDate = x.scriptFiles.ModifiedDate,
            CreatedByDisplayName = x.scriptFiles.CreatedByUser.DisplayName, ModifiedByDisplayName = x.scriptFiles.ModifiedByUser.DisplayName,
            DataReviewProcess = x.scriptFiles.DataReviewProcess, DataReviewProcessName = x.scriptFiles.DataReviewProcessName, ReviewerId = x.scriptFiles.ReviewerId,
            Autorun = x.scriptFiles.Autorun, SystemPost = x.scriptFiles.SystemPost, Runnable = x.scriptFiles.Runnable, RunnerRequired = x.scriptFiles.RunnerRequired,
            SapSystemId = x.scriptFiles.SapSystemId, SapConnectionName = x.scriptFiles.SapConnectionName, SapClient = x.scriptFiles.SapClient, SystemUsageLevel = x.scriptFiles.SystemUsageLevel,
            FileAsAttachment = x.scriptFiles.FileAsAttachment, PublishAsWebService = x.scriptFiles.PublishAsWebService, MultipleScriptType = x.scriptFiles.MultipleScriptType,
            DataTemplateStoreId = x.scriptFiles.DataTemplateStoreId, DataTemplateName = x.scriptFiles.DataTemplateName, DataTemplateID = x.scriptFiles.DataTemplateID,
            DataTemplateVersion = x.scriptFiles.DataTemplateVersion, ReferenceSchemaType = x.scriptFiles.ReferenceSchemaType, ComposerPkgID = x.scriptFiles.ComposerPkgID,
            SupportingDocs = x.scriptFiles.SupportingDocs, InputFiles = x.scriptFiles.InputFiles, LinkedScriptFiles = x.scriptFiles.LinkedScriptFiles, SAPObjects = x.scriptFiles.SAPObjects,
            LibraryName = x.LibraryName, libraryType = (LibraryType)x.LibraryType, Favorite = x.ObjectId
        };

        /// <summary>
        /// Latest active solutions of the library, for OData queries.
        /// </summary>
        public ServiceResponse<IQueryable<ScriptFileInfo>> GetSolutionsAsync(FinxContext finxContext, Guid LibraryId)
        {
            // The always-true condition leaves Solutions' own filter (tenant, teamspace, library,
            // latest, active) as the only one.
            return Solutions(finxContext, LibraryId, x => true);
        }

        /// <summary>
        /// As GetSolutionsAsync, limited to solutions that accept submissions (runnable).
        /// </summary>
        public ServiceResponse<IQueryable<ScriptFileInfo>> GetSolutionsForSubmitAsync(FinxContext finxContext, Guid LibraryId)
        {
            // Compares with true because Runnable may be nullable, so a null flag counts as not
            // runnable.
            return Solutions(finxContext, LibraryId, x => x.scriptFiles.Runnable == true);
        }

        /// <summary>
        /// Looks up one latest active solution of the library by its exact FileName; a name missing
        /// from the library gives NotFound instead of a null result.
        /// </summary>
        public async Task<ServiceResponse<ScriptFileInfo>> GetSolutionByNameAsync(FinxContext finxContext, Guid LibraryId, string Title)
        {
            var response = new ServiceResponse<ScriptFileInfo> { ResponseStatus = ResponseStatus.Success };
            // Only here is the query run, and at most one row is read; if several latest rows
            // share the title, whichever the database returns first is used.
            response.Result = await Solutions(finxContext, LibraryId, x => x.scriptFiles.FileName == Title).Result.FirstOrDefaultAsync();
            // The status starts as Success and changes to NotFound only when no row matched, with
            // the error code Solution_NOT_FOUND.
            if (response.Result == null)
                response.AddError("Solution_NOT_FOUND", $"Solution {Title} does not exists").ResponseStatus = ResponseStatus.NotFound;
            return response;
        }

        /// <summary>
        /// Latest solutions of the teamspace on which the user holds the given permission mask.
        /// </summary>
        public ServiceResponse<IQueryable<ScriptFileInfo>> getAllAppTemplates(FinxContext finxContext, long Permission)
        {
            // The logged-in user, teamspace and tenant must all be set in the context, since
            // .Value throws on a null nullable. The permission mask passes unchanged to the
            // repository, which does the filtering.
            var result = iFileInfoScriptRepository.getAllAppTemplates(finxContext.LoggedInUserId.Value, finxContext.TeamspaceId.Value, finxContext.TenantId.Value, Permission).Select(ToScriptFileInfo);
            return new ServiceResponse<IQueryable<ScriptFileInfo>> { ResponseStatus = ResponseStatus.Success, Result = result };
        }

        /// <summary>
        /// Every active version of the solution.
        /// </summary>
        public ServiceResponse<IQueryable<ScriptFileInfo>> GetVersionhistory(FinxContext finxContext, Guid LibraryId, Guid SolutionId)
        {
            // The rows are rebuilt with ObjectId false, so every version in the history has
            // Favorite false, whatever the user's flags are.
            var result = iFileInfoScriptRepository.getSolutionHistory(finxContext.TeamspaceId.Value, finxContext.TenantId.Value, LibraryId, SolutionId)
                .Select(x => new ExcelTemplates { LibraryName = x.LibraryName, LibraryType = x.LibraryType, scriptFiles = x.scriptFiles, ObjectId = false }).Select(ToScriptFileInfo);
            return new ServiceResponse<IQueryable<ScriptFileInfo>> { ResponseStatus = ResponseStatus.Success, Result = result };
        }

        /// <summary>
        /// Shared base of the library lists: the library lookup runs at once, but the solution
        /// query stays deferred, and the caller's condition is applied to the ExcelTemplates rows
        /// before projection.
        /// </summary>
        private ServiceResponse<IQueryable<ScriptFileInfo>> Solutions(FinxContext finxContext, Guid LibraryId, Expression<Func<ExcelTemplates, bool>> condition)
        {
            // GetSolutionsByLibraryId sets only the solution and favourite flag of ExcelTemplates (and EF allows no second,
            // different initializer of it in the query), so the library's name and type go into the projection as values.
            var library = libraryRepository.Get(x => x.id == LibraryId && x.TeamspaceId == finxContext.TeamspaceId).Select(x => new { x.Name, x.Type }).FirstOrDefault();
            // If no library with this id exists in the teamspace, library is null and every row
            // gets a null LibraryName and library type 0. The filter uses the library id as
            // StoreId and keeps only rows that are both latest and Active.
            var result = iFileInfoScriptRepository.GetSolutionsByLibraryId(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.IsLatest && x.State == (int)DAL.Entities.Constants.State.Active, finxContext.LoggedInUserId)
                .Where(condition)
                .Select((Expression<Func<ExcelTemplates, ScriptFileInfo>>)new LibraryValues(library?.Name, library?.Type ?? 0).Visit(ToScriptFileInfo));
            // The result is always Success, even when the query matches nothing; callers detect
            // emptiness themselves.
            return new ServiceResponse<IQueryable<ScriptFileInfo>> { ResponseStatus = ResponseStatus.Success, Result = result };
        }

        /// <summary>
        /// Puts the given library name and type in place of ExcelTemplates.LibraryName and LibraryType.
        /// </summary>
        private class LibraryValues : ExpressionVisitor
        {
            /// <summary>
            /// Value written for every x.LibraryName in the rewritten projection.
            /// </summary>
            private readonly string name;
            /// <summary>
            /// Kept as int and cast to LibraryType by the projection; for example 2 becomes
            /// (LibraryType)2 in libraryType.
            /// </summary>
            private readonly int type;

            public LibraryValues(string name, int type)
            {
                this.name = name;
                this.type = type;
            }

            /// <summary>
            /// Only member accesses made directly on the lambda parameter are replaced.
            /// x.scriptFiles.FileName has a member, not the parameter, as its Expression, so it and
            /// every other scriptFiles field pass through unchanged.
            /// </summary>
            protected override Expression VisitMember(MemberExpression node)
            {
                // For example, with name "Finance" the projection's LibraryName = x.LibraryName
                // becomes LibraryName = "Finance", a constant that EF sends as a value.
                if (node.Expression is ParameterExpression && node.Member.Name == nameof(ExcelTemplates.LibraryName))
                    return Expression.Constant(name, typeof(string));
                if (node.Expression is ParameterExpression && node.Member.Name == nameof(ExcelTemplates.LibraryType))
                    return Expression.Constant(type);
                // Every other node is rebuilt with its visited children, so the rest of the
                // projection keeps its shape.
                return base.VisitMember(node);
            }
        }

        /// <summary>
        /// Stores a new composer package (first version) with its file content.
        /// </summary>
        private async Task<ServiceResponse<SolutionFile>> AddSolutiontAsync(SolutionFile solutionFile)
        {
            // Created and modified fields are set to the same instant and user, so a new package
            // looks unmodified.
            solutionFile.CreatedDate = DateTime.UtcNow;
            solutionFile.ModifiedBy = solutionFile.CreatedBy;
            solutionFile.ModifiedDate = solutionFile.CreatedDate;
            // A new package id is generated whatever the caller supplied.
            solutionFile.ComposerPkgID = Guid.NewGuid();
            solutionFile.IsLatest = true;
            // A version of 0 means none was given and becomes 1; any other value, for example 3,
            // is kept.
            solutionFile.Version = solutionFile.Version == 0 ? (short)1 : solutionFile.Version;
            solutionFile.Locked = false;
            solutionFile.State = EnumState.New;
            // The same SolutionFile is mapped twice, once to the package row and once to its blob
            // row, which is attached to the package so both are added together.
            FR_FileInfo_ComposerPkg package = FRMap.mapper.Map<SolutionFile, FR_FileInfo_ComposerPkg>(solutionFile);
            package.FR_FileBlob_SolutionFiles = FRMap.mapper.Map<SolutionFile, FR_FileBlob_SolutionFiles>(solutionFile);
            package.FR_FileBlob_SolutionFiles.FileID = Guid.NewGuid();
            package = composerPackageRepository.Add(package);
            // Nothing reaches the database until this save; the response is mapped from the
            // package the repository returned, with its generated ids.
            await composerPackageRepository.SaveChangesAsync();
            return new ServiceResponse<SolutionFile> { ResponseStatus = ResponseStatus.Created, Result = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(package) };
        }
    }
}
