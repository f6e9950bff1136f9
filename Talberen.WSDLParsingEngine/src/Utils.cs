using System.Web;
using System.Net.Cache;
using System.Xml.Xsl;

namespace Talberen.WSDLParsingEngine
{
}
