/*
 * Names a group, a role and an actor login together with a long process definition id.
 */
namespace MelriTro.Workflow.Shared.Models
{
    public class WFActorGroupModel
    {

        public WFActorGroupModel()
        {
        }
        public string GroupName { get; set; }
        public string RoleName { get; set; }
        public string ActorLogin { get; set; }
        public long ProcDefId { get; set; }
    }
}
