/*
 * Plain data classes for a publish request: a PublishEntity holds a list of script entries, each
 * pairing raw script bytes with a name and type, plus one PublishProperties record of service
 * settings. The constructors create the nested list and properties object, so a new entity can be
 * filled in without null checks.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class PublishEntity
    {
        public PublishEntity()
        {
            this.PublishProperties = new PublishProperties();
            Scripts = new List<ServerScriptEntity>();
        }
        public List<ServerScriptEntity> Scripts { get; set; }
        public PublishProperties PublishProperties { get; set; }

    }
    public class ServerScriptEntity
    {
        public byte[] ScriptBlob { get; set; }
        public ScriptProps ScriptProps { get; set; }
    }
    public class ScriptProps
    {
        public string ScriptName { get; set; }
        public string ScriptType { get; set; }

    }
    public class PublishProperties
    {
        public PublishProperties()
        {
            // Only these two strings start empty; ConnectionName, SystemPostUser and ProductType
            // stay null until they are set.
            ServiceName = string.Empty;
            ServiceDescription = string.Empty;
        }
        public bool IsAsync { get; set; }
        public bool ValidationOn { get; set; }
        public string ConnectionName { get; set; }
        public string ServiceName { get; set; }
        public string ServiceDescription { get; set; }
        public string SystemPostUser { get; set; }
        public bool EnableCache { get; set; }
        public bool IsOverwrite { get; set; }
        public bool GUIDependency { get; set; }
        public string ProductType { get; set; }

    }
}
