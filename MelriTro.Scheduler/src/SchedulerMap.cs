/*
 * Maps scheduler jobs between the in-memory JobModel and the stored SchedulerJobDetails entity
 * with one AutoMapper mapper, built once by the static constructor and read through the public
 * mapper field. The two mappings are not mirror images. Going to the entity, enums are narrowed to
 * nullable bytes. Coming back, a missing schedule type becomes the zero enum value and StartDate
 * and CreatedBy are mapped explicitly.
 */
using AutoMapper;
using Newtonsoft.Json;
using System;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Scheduler
{
    public static class SchedulerMap
    {
        /// <summary>
        /// Stays null until the static constructor runs, which happens before any static member of
        /// this class is first used, so callers going through SchedulerMap always see a built
        /// mapper.
        /// </summary>
        public static IMapper mapper = null;

        /// <summary>
        /// Create static constructor
        /// </summary>
        static SchedulerMap()
        {
            AutoMapSchedulerModelToEntity();
        }

        /// <summary>
        /// Public, so it can be called again; each call builds a new configuration and replaces the
        /// shared mapper.
        /// </summary>
        public static void AutoMapSchedulerModelToEntity()
        {
            // JobData is stored as a JSON string, so model to entity serializes it, and entity to
            // model reads it back into the dictionary the jobs index.
            var config = new MapperConfiguration(cfg =>
            {
                // Scheduler Model
                cfg.CreateMap<JobModel, SchedulerJobDetails>()
                .ForMember(dest => dest.ID, opt => opt.MapFrom(src => src.JobId))
                .ForMember(dest => dest.JobData, opt => opt.MapFrom(src => JsonConvert.SerializeObject(src.JobData)))
                .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Type))
                .ForMember(dest => dest.ClassName, opt => opt.MapFrom(src => src.ClassName))
                .ForMember(dest => dest.MoreInfo, opt => opt.MapFrom(src => src.MoreInfo))
                .ForMember(dest => dest.CronExpression, opt => opt.MapFrom(src => src.CronExpression))
                .ForMember(dest => dest.ProductType, opt => opt.MapFrom(src => src.ProductType != null ? (byte?)src.ProductType : null))
                .ForMember(dest => dest.ScheduleType, opt => opt.MapFrom(src => (byte?)src.ScheduleType));

                // A null stored ScheduleType is read as 0, so an entity with no schedule type gets
                // (SchedulerJobType)0 rather than staying empty; JobData stays null when the
                // column is null instead of being deserialized.
                cfg.CreateMap<SchedulerJobDetails, JobModel>()
                 .ForMember(dest => dest.JobId, opt => opt.MapFrom(src => src.ID))
                 .ForMember(dest => dest.JobData, opt => opt.MapFrom(src => src.JobData == null ? null : JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<object, object>>(src.JobData)))
                 .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Type))
                 .ForMember(dest => dest.ClassName, opt => opt.MapFrom(src => src.ClassName))
                 .ForMember(dest => dest.MoreInfo, opt => opt.MapFrom(src => src.MoreInfo))
                 .ForMember(dest => dest.StartDate, opt => opt.MapFrom(src => src.StartDate))
                 .ForMember(dest => dest.CreatedBy, opt => opt.MapFrom(src => src.CreatedBy))
                 .ForMember(dest => dest.ProductType, opt => opt.MapFrom(src => src.ProductType != null ? (ProductType?)src.ProductType : null))
                 .ForMember(dest => dest.ScheduleType, opt => opt.MapFrom(src => (SchedulerJobType)(src.ScheduleType ?? 0)));
            });
            mapper = config.CreateMapper();
        }
    }
}
