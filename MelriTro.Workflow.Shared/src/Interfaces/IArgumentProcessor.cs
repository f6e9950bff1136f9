/*
 * Declares one method that rewrites an argument string using the current user, form XML with its
 * namespaces, site URLs, a form element id and promoted JSON.
 */
using System.Xml;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Workflow.Shared.Interfaces
{
    public interface IArgumentProcessor
    {
        string ProcessArgumentSubstitutions(string theArguments, UserModel currentUser, XmlDocument formXmlDoc, XmlNamespaceManager xmlNamespaceManager, bool escapeSql, string siteUrl, string siteRelativeUrl, string relativeFormElementId, JObject promotedJson);


    }
}
