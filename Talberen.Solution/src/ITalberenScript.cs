/*
 * Describes a GUID-identified script with a read-only script name, a web service name, a
 * description, a WSDL URL and a republish flag. It also carries server, client and system-post
 * settings. Publish returns a string result.
 */
namespace Talberen.Solution
{
    public interface ITalberenScript : IGuidIdentifiable
    {
        string ScriptName { get; }
        string WebServiceName { get; set; }
        string WebServiceDescription { get; set; }
        string WsdlUrl { get; set; }
        bool RePublish { get; set; }

        string SapServer { get; set; }
        string SapClient { get; set; }
        bool SystemPostOrDelegate { get; set; }
        string SystemPostUserName { get; set; }

        /// <summary>
        /// Publish the associated Talberen script
        /// </summary>
        string Publish();
    }
}
