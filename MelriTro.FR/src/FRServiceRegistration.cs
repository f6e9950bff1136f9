/*
 * Sets up the FR module inside the host application. RegisterServices maps FR service and
 * repository interfaces to their implementations in a Unity container, then asks the already
 * registered service bus to subscribe to DeleteFinxFR messages. RegisterOdata adds FR entity sets
 * and functions bound to the NewLibrary collection to an OData model builder. Both methods only
 * add configuration, and the host is expected to call each once at startup.
 */
using Unity;
using Microsoft.AspNet.OData.Builder;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Repositories;
using MelriTro.FR.Services;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR
{
    /// <summary>
    /// Holds the module's startup wiring as static methods, so it keeps no state of its own and
    /// works only on the container or builder passed in.
    /// </summary>
    public static class FRServiceRegistration
    {
        /// <summary>
        /// Registers with RegisterType and no lifetime manager, which in Unity gives transient
        /// lifetime, so each resolve builds a new instance.
        /// </summary>
        public static void RegisterServices(IUnityContainer container)
        {
            // Unity looks up dependencies only when a type is resolved, so these registrations can
            // come in any order. Every dependency just has to be registered before the first
            // Resolve of a type that needs it.
            container.RegisterType<IComposerPackageService, ComposerPackageService>();
            container.RegisterType<IComposerPackageRepository, ComposerPackageRepository>();
            container.RegisterType<ILibraryService, LibraryService>();
            container.RegisterType<ILibraryRepository, LibraryRepository>();
            container.RegisterType<IZipFileRepository, ZipFileRepository>();
            container.RegisterType<IZipFileRepository, ZipFileRepository>();
            container.RegisterType<IFileInfoScriptRepository, FileInfoScriptRepository>();
            container.RegisterType<IFileInfoDataTemplateRepository, FileInfoDataTemplateRepository>();
            container.RegisterType<IFileInfoDataFileRepository, FileInfoDataFileRepository>();
            container.RegisterType<IFileBlobScriptRepository, FileBlobScriptRepository>();
            container.RegisterType<IFileInfoDataRepository, FileInfoDataRepository>();
            container.RegisterType<IImageRepository, ImageRepository>();
            container.RegisterType<IFavoritesRepository, FavoritesRepository>();

            container.Resolve<IFinxServiceBus>();
            // The bus is resolved here, during registration, so IFinxServiceBus and anything its
            // constructor needs must already be in the container before RegisterServices runs.
            // Otherwise Unity fails to resolve the interface and the rest of the registration
            // never runs.
            var serviceBus = container.Resolve<IFinxServiceBus>();
            // The subscription is created as a side effect of registration, so it happens once per
            // call of RegisterServices and not per request.
            serviceBus.CreateSubscription(MessageType.DeleteFinxFR);

            container.RegisterType<IFileInfoSupportingDocumentRepository, FileInfoSupportingDocumentRepository>();
            container.RegisterType<IFileInfoInputFileRepository, FileInfoInputFileRepository>();
            container.RegisterType<IFileInfoDataTemplateRepository, FileInfoDataTemplateRepository>();
            container.RegisterType<IFileProcessingService, FileProcessingService>();

            container.RegisterType<ITemplateRepository, TemplateRepository>();
            container.RegisterType<IImageService, ImageService>();
            container.RegisterType<ITemplateService, TemplateService>();
            container.RegisterType<IFilePropertiesService, FilePropertiesService>();

            container.RegisterType<IDataDictionaryService, DataDictionaryService>();
            container.RegisterType<IFileInfoDataDictionaryRepository, FileInfoDataDictionaryRepository>();
            container.RegisterType<IGroupRoleMapRepository, GroupRoleMapRepository>();
            container.RegisterType<IGroupRepository, GroupRepository>();
            container.RegisterType<IRolesRepository, RolesRepository>();
            container.RegisterType<IFileInfoDataTemplateRepository, FileInfoDataTemplateRepository>();

            container.RegisterType<IFileMetaInfoScriptFileRepository, FileMetaInfoScriptFileRepository>();
            container.RegisterType<ISolutionDatasetRepository, SolutionDatasetRepository>();

            container.RegisterType<IDataStoreColumnRepository, DataStoreColumnRepository>();

            container.RegisterType<INewDataItemService, NewDataItemService>();
            container.RegisterType<ISolutionService, SolutionService>();

            container.RegisterType<ISqlManager, SqlManager>();

            container.RegisterType<IFavoritesService, FavoritesService>();
        }

        /// <summary>
        /// Entity-set names become URL segments. Functions declared on the NewLibrary collection
        /// are called under the LibraryOdata set, for example as a GET on LibraryOdata followed by
        /// the function name.
        /// </summary>
        public static void RegisterOdata(ODataModelBuilder builder)
        {
            builder.EntitySet<NewLibrary>("LibraryOdata");
            builder.EntitySet<ScriptFileInfo>("Scripts");
            builder.EntitySet<InputFileListItem>("InputFileListItem");
            builder.EntitySet<SupportingDocumentListItem>("SupportingDocument");
            builder.EntitySet<DataTemplateListItem>("DataTemplateListItem");
            builder.EntitySet<GetAppTemplate>("GetAppTemplate");
            // Binds GetAppTemplate to the collection with one short parameter, so a call passes it
            // in the URL as GetAppTemplate(localeId=1).
            builder.EntityType<NewLibrary>().Collection.Function("GetAppTemplate").Returns<GetAppTemplate>().Parameter<short>("localeId");
            builder.EntityType<NewLibrary>().Collection.Function("GetDataDictionaryFiles").Returns<DataDictionaryListItem>().Parameter<string>("StoreID");
            builder.EntityType<NewLibrary>().Collection.Function("getlibraries").Returns<NewLibrary>();
            // Tells the builder not to link LibraryWithPropertyDetails to any base type, so it is
            // modeled as a standalone entity type.
            builder.EntityType<LibraryWithPropertyDetails>().DerivesFromNothing();
            builder.EntityType<NewLibrary>().Collection.Function("getLibrariesForSubmit").Returns<NewLibrary>();
            builder.EntityType<NewLibrary>().Collection.Function("GetFavoriteTemplates").Returns<GetUserDashboardTemplates>();
            // Parameter names are part of the function's URL signature, so a caller must write
            // libraryId with this exact casing.
            builder.EntityType<NewLibrary>().Collection.Function("getScriptSolutions").Returns<ScriptFileInfo>().Parameter<string>("libraryId");
            builder.EntityType<NewLibrary>().Collection.Function("getSolutionTemplate").Returns<ScriptFileInfo>().Parameter<string>("libraryId");
            // The function configuration is kept in a variable so that two parameters can be added
            // to it. A call then supplies both, as in
            // getsolutiondataitems(libraryId='a',solutionid='b').
            var solutionDataItemsFunction = builder.EntityType<NewLibrary>().Collection.Function("getsolutiondataitems").Returns<DataFileListItem>();
            solutionDataItemsFunction.Parameter<string>("libraryId");
            solutionDataItemsFunction.Parameter<string>("solutionid");
            // Returns UserModel values for a given library and solution name. Both parameters are
            // declared on the same function configuration.
            var notifiedUsersFunction = builder.EntityType<NewLibrary>().Collection.Function("GetNotifiedUsersList").Returns<UserModel>();
            notifiedUsersFunction.Parameter<string>("libraryId");
            notifiedUsersFunction.Parameter<string>("solutionName");
            builder.EntityType<NewLibrary>().Collection.Function("GetAllAppsSolutions").Returns<SolutionInfo>();
            builder.EntityType<NewLibrary>().Collection.Function("GetAppSolutions").Returns<SolutionInfo>();
            builder.EntityType<NewLibrary>().Collection.Function("getAllAppTemplates").Returns<ScriptFileInfo>();
            // These count-style functions take no parameters, so they are called with empty
            // parentheses on the collection.
            builder.EntityType<NewLibrary>().Collection.Function("getAppSolutionswithTaskCount").Returns<AppSolutionsWithTaskCountModel>();
            builder.EntityType<NewLibrary>().Collection.Function("GetAppSolutionswithProcessCount").Returns<AppSolutionsWithProcessCountModel>();
            builder.EntityType<NewLibrary>().Collection.Function("getlibrariesWithSolutionCount").Returns<LibrariesWithSolutionsCountModel>();
            builder.EntityType<NewLibrary>().Collection.Function("GetAppSolutionswithDataItemCount").Returns<AppSolutionsWithDataItemCountModel>();
            builder.EntityType<NewLibrary>().Collection.Function("GetAppSolutionswithTaskCountV2").Returns<AppSolutionsWithTaskCountandProcessTypeModel>();
            // Follows the same two-parameter pattern as getsolutiondataitems, keyed by libraryId
            // and solutionid, and returns ScriptFileInfo values.
            var versionHistoryFunction = builder.EntityType<NewLibrary>().Collection.Function("versionhistory").Returns<ScriptFileInfo>();
            versionHistoryFunction.Parameter<string>("libraryId");
            versionHistoryFunction.Parameter<string>("solutionid");
        }
    }
}
