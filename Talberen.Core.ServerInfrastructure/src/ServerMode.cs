/*
 * Server operation modes; None is 0 and so is the default.
 */
namespace Talberen.Core.ServerInfrastructure
{
    public  enum ServerMode
    {
        None, AutoPost, Publish, Execute,QueryLov
    }
}
