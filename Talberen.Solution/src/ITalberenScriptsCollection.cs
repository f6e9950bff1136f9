/*
 * Describes an indexed collection of scripts. It adds an existing script or builds one from a file
 * path, optionally with a web service name, description and republish flag. It removes scripts by
 * script name, looks them up by GUID or name, and checks for duplicate script or web service
 * names.
 */
using System;

namespace Talberen.Solution
{
    public interface ITalberenScriptsCollection
    {
        ITalberenScript this[int i] { get; }

        void AddScript(ITalberenScript script);
        ITalberenScript AddScript(string filePath, string webServiceName, string webServiceDescription, bool rePublish);
        ITalberenScript AddScript(string filePath);

        bool RemoveScript(string scriptName);
        
        ITalberenScript GetScriptByGuid(Guid guid);
        ITalberenScript GetScriptByName(string scriptName);

        int GetScriptsCount();

        bool IsDuplicateScript(string scriptName);
        bool IsDuplicateWebService(string webServiceName);
    }
}
