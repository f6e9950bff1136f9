/*
 * Keeps the source and destination task arrays given to its constructor in private fields.
 */
namespace MelriTro.WF.Impl
{
    public class PerformerFilterBypassImpl
    {
        string[] SourceTasks;
        string[] DestinationTasks;

        public PerformerFilterBypassImpl(string[] SourceTasks, string[] DestinationTasks)
        {
            this.DestinationTasks = DestinationTasks;
            this.SourceTasks = SourceTasks;
        }
    }
}
