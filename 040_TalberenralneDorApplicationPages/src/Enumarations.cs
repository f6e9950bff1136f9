namespace Talberen.ralneDor.ApplicationPages.Common
{
}
