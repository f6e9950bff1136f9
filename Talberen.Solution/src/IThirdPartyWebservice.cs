/*
 * Describes a GUID-identified third-party web service with a name, file name, URL, IsFile flag and
 * read-only pseudo name. It also carries optional account settings: user name, password, domain
 * and a flag for them.
 */
using System.Xml.XPath;

namespace Talberen.Solution
{
	public interface IThirdPartyWebservice : IGuidIdentifiable
	{
        string Name { get; set; }
        string FileName { get; set; }        
		string PseudoName { get; }
		string URL { get; set; }
        bool IsFile { get; set; }

        string UserName { get; set; }
        string Password { get; set; }
        string Domain { get; set; }
        bool IsSpecifiedAccount { get; set; }
    }
}
