using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models;
using MelriTro.DAL;
using MelriTro.DAL.Entities.WF;
using AutoMapper;

namespace MelriTro.Workflow
{
	public static class WFMap
	{
		/// <summary>
		/// Assigned once by the static constructor; calling AutoMapModelToEntity again swaps in a
		/// new mapper built from the same maps.
		/// </summary>
		public static IMapper mapper = null;
		static WFMap()
		{
			AutoMapModelToEntity();
		}

		public static void AutoMapModelToEntity()
		{
			var config = new MapperConfiguration(cfg =>
			{
				// ProcDef -related:

				cfg.CreateMap<ProcDef, WFProcDefModel>();

				// Process -related:

				cfg.CreateMap<WFPerformerModel, WF_Performer>()
					.ForMember(dest => dest.WFProcess, opt => opt.Ignore());

				// The stored ProcessDataItemType value is cast to the enum, so a number with no
				// matching member still maps without error.
				// Salt is a byte? on the entity and a byte[] on the model, which no map joins (AutoMapper 8.0 stops
				// building the whole configuration on such a member), so it is left unmapped.
				cfg.CreateMap<WF_Process, WFProcessModel>()
					.ForMember(dest => dest.svDt, opt => opt.Ignore())
					.ForMember(dest => dest.Salt, opt => opt.Ignore())
					.ForMember(dest => dest.ProcessDataItemType, opt => opt.MapFrom(src => (ProcessDataItemType)src.ProcessDataItemType))
					.ForMember(dest => dest.WFAssignmentHistory, opt => opt.Ignore()) // WorkFlow Assignment
					.ForMember(dest => dest.WFProcDefModel, opt => opt.Ignore()); // WorkFlow ProcDef

				// WorkFlow ActionDefinition
				cfg.CreateMap<ActDef, WFActivityDefModel>();

				//PerformerDef
				cfg.CreateMap<PerformerDef, WFPerformerDefModel>();

				// WorkFlow Assignment
				cfg.CreateMap<WF_Assignment, WFAssignmentModel>();
                // Entity-to-same-entity map, so one WF_Assignment's values can be copied onto
                // another instance.
                cfg.CreateMap<WF_Assignment, WF_Assignment>();
                cfg.CreateMap<WFAssignmentModel, WF_Assignment>();

                // Model SolutionLibraryId goes into entity LibraryId; the differing names mean the
                // default name matching would leave LibraryId unset.
                cfg.CreateMap<WFProcessModel, WF_Process>()
					.ForMember(dest => dest.LibraryId, opt => opt.MapFrom(src => src.SolutionLibraryId));

                // WorkFlow Performer
                cfg.CreateMap<WFPerformerProjection, WFPerformerModel>();
                cfg.CreateMap<WFPerformerModel, WFPerformerProjection>();
                #region Server To WF

                cfg.CreateMap<WFServerConfigurationModel, ServerConfiguration>();

				#endregion Server To WF

				#region WF Draft To WF Draft Shared

				// Name is ignored, so it keeps the DraftModel's default after mapping.
				cfg.CreateMap<Draft, DraftModel>()
				.ForMember(dest => dest.Name, opt => opt.Ignore());

				#endregion

				#region ProcessLifeCycle
                cfg.CreateMap<ProcessLifeCycleModel, ProcessLifeCycle>();
				cfg.CreateMap<ASSIGNMENT_LifeCycleModel, ASSIGNMENT_LifeCycle>();
				#endregion ProcessLifeCycle
			});
			mapper = config.CreateMapper();
		}
	}
}
