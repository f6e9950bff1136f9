/*
 * Enumerates four licensing message kinds, implicitly numbered zero to three.
 */
namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    public enum LicensingServiceMessagesTypes
    {
        Update,

        Information,

        Warning,

        Error
    }
}
