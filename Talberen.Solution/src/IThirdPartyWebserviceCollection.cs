/*
 * Describes an indexed collection of third-party web services that adds one directly or from its
 * fields, removes one by pseudo name, and finds one by pseudo name, name or file name. Two name
 * checks return a bool and pass an explanatory message back through an out parameter.
 */
using System.Xml.XPath;

namespace Talberen.Solution
{
	public interface IThirdPartyWebserviceCollection
	{
        IThirdPartyWebservice this[int i] { get; }

        void AddWebservice(IThirdPartyWebservice pobjWebservice);
        /// <summary>
        /// This overload also takes a user name, password, domain and the specified-account flag,
        /// while the shorter overload below omits them.
        /// </summary>
        IThirdPartyWebservice AddWebservice(string strName, string strFileName, string strURL, bool isFile, string strUserName, string strPassword, string strDomain, bool isSpecifiedAccount);
        IThirdPartyWebservice AddWebservice(string strName, string strFileName, string strURL, bool isFile);
		bool RemoveWebserviceByPseudoName(string pstrName);

        IThirdPartyWebservice GetWebserviceByPseudoName(string name);
        IThirdPartyWebservice GetWebserviceByName(string name);
        IThirdPartyWebservice GetWebserviceByFileName(string name);
		
        bool IsNameAllowed(string pstrName, out string theMessage);
        bool IsWebserviceWithValidName(string pstrWebserviceName, out string theMessage);

		int GetWebserviceCount();
    }
}
