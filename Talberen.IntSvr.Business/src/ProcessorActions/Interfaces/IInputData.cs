/*
 * Empty base type that action inputs derive from and actions downcast.
 */
namespace Talberen.IntSvr.Business.ProcessorActions.Interfaces
{
    public class IInputData
    {
    }
}
