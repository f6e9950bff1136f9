
namespace Talberen.IntSvr.Business.ProcessorActions.Interfaces
{
    /// <summary>
    /// Interface containing action method of processor class.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Actions this instance.
        /// </summary>
        /// <returns>Return Output data</returns>
        IOutputData Action(IInputData actionData);
    }
}
