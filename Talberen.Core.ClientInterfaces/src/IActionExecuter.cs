/*
 * Runs one action on an input of type T and returns an ActionResult; T is contravariant.
 */
namespace Talberen.Core.ClientInterfaces
{
    public interface IActionExecuter<in T>
    {
        ActionResult Action(T data);
    }
}
