using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow
{
    /// <summary>
    /// The post execution plugin interface
    /// </summary>
    public interface IWFPostExecutor
    {
        /// <summary>
        /// After an assignment has been completed, this plugin is called.
        /// </summary>
        void Execute(WFContext theContext);

    }

}
