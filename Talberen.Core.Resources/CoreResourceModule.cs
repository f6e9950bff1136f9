/*
 * Ties the core message resources to ResourceManagerName.CoreResourceManager by giving the locator
 * a ResourceManager over this assembly's embedded CoreResources table.
 */
namespace Talberen.Core.Resources
{
    using System.Resources;
    using Talberen.Core.ClientData.Resources;

    /// <summary>
    /// Registers the core messages under <see cref="ResourceManagerName.CoreResourceManager"/>.
    /// </summary>
    [CoreResources]
    public class CoreResourceModule : CoreResourceModuleBase
    {
        public override void RegisterResourceManager(CoreResourceLocator resourceManagerService)
        {
            // The base name must match the embedded resource's full name, or lookups fail at first
            // read.
            resourceManagerService.RegisterResourceManager(ResourceManagerName.CoreResourceManager,
                new ResourceManager("Talberen.Core.Resources.CoreResources", typeof(CoreResourceModule).Assembly));
        }
    }
}
