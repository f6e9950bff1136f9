/*
 * Builds one AutoMapper configuration for integration server job models and keeps the resulting
 * mapper in a static field, so every caller shares a single IMapper.
 */
using AutoMapper;
using Talberen.Core.ServerHelper;
using MelriTro.DAL.Entities.IS;

namespace Talberen.IntSvr.Server
{
    public static class ISMap
    {
        /// <summary>
        /// The static constructor fills this field, and it runs before the first access to any
        /// static member, so reads through ISMap.mapper never see the initial null.
        /// </summary>
        public static IMapper mapper = null;
        static ISMap()
        {
            // Automap the FINX entities ot DB entities
            AutoMapISModelToEntity();
        }
       
        // Mapping ISModel to ISEntity

        private static void AutoMapISModelToEntity()
        {
            MapperConfiguration configuration = new MapperConfiguration(cfg =>
            {
                // The listed members either have different names or come from the nested
                // ScriptInfo and DataSources objects, which are flattened onto the entity;
                // unlisted members follow AutoMapper's same-name convention.
                cfg.CreateMap<JobDetail, IS_JobDetail>()
                       .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.JobId))
                       .ForMember(dest => dest.TeamspaceID, opt => opt.MapFrom(src => src.TeamspaceId))
                       .ForMember(dest => dest.TenantID, opt => opt.MapFrom(src => src.TenantId))
                       .ForMember(dest => dest.UserID, opt => opt.MapFrom(src => src.UserId))
                       .ForMember(dest => dest.UserName, opt => opt.MapFrom(src => src.UserName))
                       .ForMember(dest => dest.ScriptStorerefId, opt => opt.MapFrom(src => src.ScriptInfo.SolutionLibraryId))
                       .ForMember(dest => dest.ScriptId, opt => opt.MapFrom(src => src.ScriptInfo.SolutionId))
                       .ForMember(dest => dest.DataFileStorerefId, opt => opt.MapFrom(src => src.DataSources.DataFileLibraryId))
                       .ForMember(dest => dest.DataFileId, opt => opt.MapFrom(src => src.DataSources.DataFileSolutionId))
                       .ForMember(dest => dest.SapConnectionName, opt => opt.MapFrom(src => src.sapConnectionname))
                       .ForMember(dest => dest.ProductType, opt => opt.MapFrom(src => src.ProductType));

                // A same-type map lets one IS_ServiceData instance be copied member by member into
                // another.
                cfg.CreateMap<IS_ServiceData, IS_ServiceData>();

            });
            mapper = configuration.CreateMapper();
        }
        
    }
}
