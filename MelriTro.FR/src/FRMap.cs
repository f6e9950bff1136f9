/*
 * Builds a single AutoMapper configuration and keeps the resulting mapper in a public static
 * field, so callers convert models with FRMap.mapper.Map. The mapper converts between FR
 * data-layer entities and the API or shared models. The static constructor runs the setup before
 * any static member of FRMap is first used. Calling AutoMapFRModelToEntity again builds a new
 * mapper and replaces the field. Most maps match properties by name; the explicit rules rename
 * identifiers, turn enums into short columns and back, and convert file content between UTF-8 text
 * and bytes.
 */
using AutoMapper;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using System;
using System.Text;

namespace MelriTro.FR
{
    /// <summary>
    /// Map Entity
    /// </summary>
    public static class FRMap
    {
        /// <summary>
        /// The field holds null until AutoMapFRModelToEntity finishes. Reading it through FRMap
        /// runs the static constructor first, so readers see the built mapper.
        /// </summary>
        public static IMapper mapper = null;

        /// <summary>
        /// .NET runs a static constructor once per app domain. If the configuration throws here,
        /// FRMap fails with TypeInitializationException, and every later use of the class throws it
        /// again.
        /// </summary>
        static FRMap() // Call mapping only once and reuse it 
        {
            AutoMapFRModelToEntity();    // call once first when application start, from here at FRMap() static constructor

        }
        /// <summary>
        /// AutoMapping between Composer and Server Files
        /// </summary>
        public static void AutoMapFRModelToEntity()
        {
            // Properties whose names and types match are mapped by convention. The ForMember rules
            // only cover members that differ in name or type.
            var config = new MapperConfiguration(cfg =>
            {

                /**** FileInfo *****/

                cfg.CreateMap<FR_FileInfo_DataFiles, FR_FileInfo_DataFiles>();

                // Data item lists: FileId is the data item id (DataFileID).
                cfg.CreateMap<FR_FileInfo_DataItemDetailsView, DataFileListItem>()
                    .ForMember(dest => dest.FileId, opt => opt.MapFrom(src => src.DataFileID));
                // SupportingDocuments is filled element by element through the SupportingDocument
                // map below; the order of CreateMap calls inside one configuration does not
                // matter. AutoMapper guards member chains in MapFrom expressions, so a null
                // CreatedByUser or ModifiedByUser yields a null display name.
                cfg.CreateMap<FR_FileInfo_DataFiles, DataFileListItemWithSupporitngDocsDetails>()
                    .ForMember(dest => dest.FileId, opt => opt.MapFrom(src => src.DataFileID))
                    .ForMember(dest => dest.CreatedByDisplayName, opt => opt.MapFrom(src => src.CreatedByUser.DisplayName))
                    .ForMember(dest => dest.ModifiedByDisplayName, opt => opt.MapFrom(src => src.ModifiedByUser.DisplayName))
                    .ForMember(dest => dest.SupportingDocuments, opt => opt.MapFrom(src => src.FR_FileInfo_SupportingDocuments));
                cfg.CreateMap<FR_FileInfo_SupportingDocuments, SupportingDocument>()
                    .ForMember(dest => dest.FileId, opt => opt.MapFrom(src => src.SupportingDocumentID))
                    .ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.FileName))
                    .ForMember(dest => dest.StoreRefId, opt => opt.MapFrom(src => src.StoreId));

                // Convert.ToInt16 converts the enum's underlying value, so a member whose value is
                // 3 is stored as 3. A value outside the short range throws OverflowException.
                cfg.CreateMap<SolutionFile, FR_FileInfo_ComposerPkg>()
                    // for input Solution fields from API not mapped to Entity names
                    .ForMember(dest => dest.FileName, opt => opt.MapFrom(src => src.FileName))
                 .ForMember(destinationMember => destinationMember.Status, opt => opt.MapFrom(src => Convert.ToInt16(src.Status)))
                 .ForMember(destinationMember => destinationMember.WorkflowType, opt => opt.MapFrom(src => Convert.ToInt16(src.WorkflowType)))
                 .ForMember(destinationMember => destinationMember.State, opt => opt.MapFrom(src => Convert.ToInt16(src.State)));

                // The text is stored as UTF-8 bytes, and the reverse map below decodes it with the
                // same encoding, so text round-trips unchanged. For example, "é" is stored as two
                // bytes.
                cfg.CreateMap<SolutionFile, FR_FileBlob_SolutionFiles>()
                     .ForMember(dest => dest.FileContent, opt => opt.MapFrom(src => Encoding.UTF8.GetBytes(src.FileContent)));         //convert string input into byte binary


                // The casts do not validate the stored short, so a number with no named enum
                // member comes back as an unnamed enum value. Here WorkflowType is cast to
                // LibraryType, not WorkFlowType.
                cfg.CreateMap<FR_FileInfo_ComposerPkg, SolutionFile>()
                    .ForMember(dest => dest.FileName, opt => opt.MapFrom(src => src.FileName))
                    .ForMember(destinationMember => destinationMember.Status, opt => opt.MapFrom(src => (SolutionStatus)src.Status))
                    .ForMember(destinationMember => destinationMember.WorkflowType, opt => opt.MapFrom(src => (LibraryType)src.WorkflowType))
                    .ForMember(destinationMember => destinationMember.State, opt => opt.MapFrom(src => (EnumState)src.State));

                cfg.CreateMap<FR_FileBlob_SolutionFiles, SolutionFile>()
                    .ForMember(dest => dest.FileContent, opt => opt.MapFrom(src => Encoding.UTF8.GetString(src.FileContent)));          //convert binary into string


                //added for API support
                cfg.CreateMap<SolutionFilePost, SolutionFile>();
                cfg.CreateMap<SolutionFilePut, SolutionFile>();


                /***** Library ********/
                cfg.CreateMap<Library, FrLibrary>().ForMember(dest => dest.Type, opt => opt.MapFrom(src => Convert.ToInt16(src.Type)))
                    .ForMember(dest => dest.WorkflowType, opt => opt.MapFrom(src => Convert.ToInt16(src.workFlowType)))
                    .ForMember(dest => dest.State, opt => opt.MapFrom(src => Convert.ToInt16(src.state)));

                //added for API support
                cfg.CreateMap<NewLibrary, FrLibrary>().ForMember(dest => dest.Type, opt => opt.MapFrom(src => Convert.ToInt16(src.Type)))
                    .ForMember(dest => dest.WorkflowType, opt => opt.MapFrom(src => Convert.ToInt16(src.workFlowType)))
                    .ForMember(dest => dest.State, opt => opt.MapFrom(src => Convert.ToInt16(src.state)));


                // This mirrors the Library-to-FrLibrary map by casting each short column back to
                // its enum.
                cfg.CreateMap<FrLibrary, Library>().
                    ForMember(dest => dest.Type, opt => opt.MapFrom(src => (LibraryType)src.Type))        //LibraryType version, use custom typed fields
                    .ForMember(dest => dest.workFlowType, opt => opt.MapFrom(src => (WorkFlowType)src.WorkflowType))
                    .ForMember(dest => dest.state, opt => opt.MapFrom(src => (EnumState)src.State));

                //added for API support
                cfg.CreateMap<FrLibrary, NewLibrary>().
                    ForMember(dest => dest.Type, opt => opt.MapFrom(src => (LibraryType)src.Type))        //LibraryType version, use custom typed fields
                    .ForMember(dest => dest.workFlowType, opt => opt.MapFrom(src => (WorkFlowType)src.WorkflowType))
                    .ForMember(dest => dest.state, opt => opt.MapFrom(src => (EnumState)src.State));
                // IncludeBase reuses the three enum rules of the FrLibrary-to-NewLibrary map, so
                // the derived model gets the same casts; its extra members map by name.
                cfg.CreateMap<FrLibrary, LibraryWithPropertyDetails>().IncludeBase<FrLibrary, NewLibrary>();

                // The four request maps below use naming convention only.
                cfg.CreateMap<LibraryPost, Library>();
                cfg.CreateMap<LibraryPut, Library>();
                cfg.CreateMap<NewLibraryPut, NewLibrary>();
                cfg.CreateMap<NewLibraryPost, NewLibrary>();

                /**** ZipFiles *****/

                cfg.CreateMap<ZipFile, FR_ZipFiles>();



                //API and Runtime go from here, API, Admin

                cfg.CreateMap<AppTemplate, GetAppTemplate>();
                // AppTemplate maps both ways with GetAppTemplate and AddAppTemplate, but only
                // outward to UpdateAppTemplate.
                cfg.CreateMap<GetAppTemplate, AppTemplate>();
                cfg.CreateMap<AddAppTemplate, AppTemplate>();
                cfg.CreateMap<AppTemplate, AddAppTemplate>();
                cfg.CreateMap<AppTemplate, UpdateAppTemplate>();


                //From admin api

                cfg.CreateMap<FormFile, FR_FileBlob_FormsFile>();
                cfg.CreateMap<FR_FileBlob_FormsFile, FormFile>();
                // FileData maps only toward the entity; no reverse map is defined.
                cfg.CreateMap<FileData, FR_FileInfo_ReferenceData>();

                // Favorites maps both ways by name.
                cfg.CreateMap<SetFavorites, Favorites>();
                cfg.CreateMap<Favorites, SetFavorites>();





                /*UG Customization*/
                cfg.CreateMap<PermissionGrouping, PermissionModel>()
                .ForMember(dest => dest.Group, opt => opt.MapFrom(src => src.Groups));
                // Convention-only map; AutoMapper applies it wherever an AllowedGroup is converted
                // to Groups, including nested members.
                cfg.CreateMap<AllowedGroup, Groups>();

            });


            // The field is assigned last, so it keeps its earlier value if building the
            // configuration throws. The configuration is never asserted valid, so destination
            // members nobody maps silently stay at their defaults.
            mapper = config.CreateMapper();

        }
    }


}
