using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;

namespace MelriTro.FR.Controllers
{
    /// <summary>
    /// Library Odata Controller
    /// </summary>

    public class LibraryOdataController : FinxOdataController
    {
        private readonly FinxContext finxContext = null;
        private readonly ILibraryService libraryService = null;
        private readonly ITemplateService TemplateService = null;
        private readonly INewDataItemService newDataItemService = null;
        private readonly IFavoritesService favoritesService = null;
        private readonly ISolutionService SolutionService = null;
        private readonly IDataStoreService DataStoreService = null;
        private readonly IDataDictionaryService DataDictionaryService = null;

        public LibraryOdataController(FinxContext finxContext, ILibraryService libraryService, ITemplateService TemplateService, IDataStoreService DataStoreService, ISolutionService SolutionService, INewDataItemService NewDataItemService, IFavoritesService favoritesService, IDataDictionaryService DataDictionaryService) : base(finxContext)
        {
            this.DataDictionaryService = DataDictionaryService;
            this.TemplateService = TemplateService;
            this.finxContext = finxContext;
            this.libraryService = libraryService;
            this.SolutionService = SolutionService;
            this.DataStoreService = DataStoreService;
            newDataItemService = NewDataItemService;
            this.favoritesService = favoritesService;
        }

        /// <summary>
        /// Gets all the app templates. 
        /// </summary>
        [HttpGet]
        [EnableQuery]
        [Authorize]
        public IQueryable<GetAppTemplate> GetAppTemplate([FromODataUri] short localeId)
        {
            return TemplateService.GetAppTemplate(localeId).Result;
        }

        /// <summary>
        /// Get the teamspace's data dictionaries, with the call's OData options passed to the service.
        /// </summary>
        [HttpGet]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public async Task<IHttpActionResult> GetDataDictionaryFiles(ODataQueryOptions<DataDictionaryListItem> odataQueryOptions, [FromODataUri] string StoreID)
        {
            ServiceResponse<List<object>> serviceResponse = await DataDictionaryService.GetDataDictionaryFiles(finxContext, odataQueryOptions);
            return Json(serviceResponse.Result);
        }

        /// <summary>
        /// Get Libraries
        /// </summary>
        /// <returns>IQueryable<NewLibrary>Libraries for the Team space</returns> 
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<NewLibrary> getlibraries()
        {
            return libraryService.GetLibraries(finxContext).Result;
        }

        /// <summary>
        /// Get Libraries
        /// </summary>
        /// <returns>IQueryable<NewLibrary>Libraries for the Team space</returns> 
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<NewLibrary> getLibrariesForSubmit()
        {
            return libraryService.GetLibrariesForSubmit(finxContext).Result;
        }

        /// <summary>     
        /// Get script solutions
        /// </summary>
        /// <returns>IQueryable<ScriptFileInfo>script solutions for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<ScriptFileInfo> getScriptSolutions([FromODataUri] string libraryId)
        {
            return SolutionService.GetSolutionsAsync(finxContext, new Guid(libraryId)).Result;
        }

        /// <summary>
        /// Get script solutions
        /// </summary>
        /// <returns>IQueryable<ScriptFileInfo>script solutions for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<ScriptFileInfo> getSolutionTemplate([FromODataUri] string libraryId)
        {
            return SolutionService.GetSolutionsForSubmitAsync(finxContext, new Guid(libraryId)).Result;
        }

        /// <summary>     
        /// Get solution data items
        /// </summary>
        /// <returns>IQueryable<DataFileListItem>solution data items for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<DataFileListItem> getsolutiondataitems([FromODataUri] string libraryId, [FromODataUri] string solutionid)
        {
            return newDataItemService.GetSolutionDataItemsAsync(finxContext, new Guid(libraryId), new Guid(solutionid)).Result;
        }


        /// <summary>     
        /// Get solution All processes
        /// </summary>
        /// <returns>IQueryable<SolutionInfo>solution All processes items for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.AllApps)]
        public IQueryable<SolutionInfo> getAllAppsSolutions()
        {
            return SolutionService.GetAllAppsSolutions(finxContext).Result;
        }


        /// <summary>     
        /// Get solution My Apps processes
        /// </summary>
        /// <returns>IQueryable<SolutionInfo>solution My Apps processes items for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<SolutionInfo> getAppSolutions()
        {
            return SolutionService.GetAppSolutions(finxContext).Result;
        }

        /// <summary>     
        /// Get app solutions templates
        /// </summary>
        /// <returns>IQueryable<ScriptFileInfo>app solutions templates for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<ScriptFileInfo> getAllAppTemplates()
        {
            return SolutionService.getAllAppTemplates(finxContext, 1024).Result;
        }

        /// <summary>     
        /// Version History of the Solution
        /// </summary>
        /// <returns>IQueryable<ScriptFileInfo>Solution versions for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<ScriptFileInfo> versionhistory([FromODataUri] string libraryId, [FromODataUri] string solutionid)
        {
            return SolutionService.GetVersionhistory(finxContext, new Guid(libraryId), new Guid(solutionid)).Result;
        }


        /// <summary>     
        /// Get Notified Users List
        /// </summary>
        /// <returns>IQueryable<UserModel>Notified Users for the Team space</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<UserModel> GetNotifiedUsersList([FromODataUri] string libraryId, [FromODataUri] string solutionName)
        {
            return DataStoreService.GetNotifiedUsersList(new Guid(libraryId), solutionName).Result;
        }

        /// <summary>
        /// Get App Solutions with Task count
        /// </summary>
        /// <returns>IQueryable<AppSolutionsWithTaskCountModel>App Solutions for with the Task Count in the Team space</returns> 
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<AppSolutionsWithTaskCountModel> GetAppSolutionswithTaskCount()
        {
            return SolutionService.GetAppSolutionswithTaskCount(finxContext).Result;
        }


        /// <summary>
        /// Get App Solutions with Task count unmatched processes
        /// </summary>
        /// <returns>IQueryable<AppSolutionsWithTaskCountandProcessTypeModel>App Solutions for with the Task Count and process type in the Team space</returns> 
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<AppSolutionsWithTaskCountandProcessTypeModel> GetAppSolutionswithTaskCountV2()
        {
            return SolutionService.GetAppSolutionswithTaskCountV2(finxContext).Result;
        }

        /// <summary>
        /// Get App Solutions with Process count and process type
        /// </summary>
        /// <returns>IQueryable<AppSolutionsWithProcessCountModel>App Solutions with Process Count and process type in the Team space</returns> 
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<AppSolutionsWithProcessCountModel> GetAppSolutionswithProcessCount()
        {
            return SolutionService.GetAppSolutionswithProcessCount(finxContext).Result;
        }

        /// <summary>
        /// Get Libraries With Solution Count
        /// </summary>
        /// <returns>IQueryable<LibrariesWithSolutionsCountModel>Libraries for with the Solutions Count in the Team space</returns> 
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<LibrariesWithSolutionsCountModel> getlibrariesWithSolutionCount()
        {
            return libraryService.GetlibrariesWithSolutionCount(finxContext).Result;
        }

        /// <summary>
        /// Get Favorite Templates
        /// </summary>
        /// <returns>IQueryable<GetUserDashboardTemplates>List of Favorite templates</returns> 
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public IQueryable<GetUserDashboardTemplates> GetFavoriteTemplates()
        {
            return favoritesService.GetTemplateFavorite().Result;
        }
    }
}
