/*
 * Plain data holder pairing a role's name with its id.
 */
namespace MelriTro.Workflow.Shared
{
    public class Roles
    {
        public string name { get; set; }
        public string id { get; set; }
        public Roles() { }
    }
}
