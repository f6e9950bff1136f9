using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelriTro.SharedInfra.Models.IS;
using Talberen.Core.ServerInfrastructure.Entities;

namespace Talberen.IntSvr.Business.Helpers
{
    /// <summary>
    /// Turns the publish request entities into the XML documents the server processor reads.
    /// </summary>
    public static class EntityConverter
    {
        /// <summary>
        /// Serializes the properties with XmlSerializer; the root element is named after the type
        /// and each property becomes a child element.
        /// </summary>
        public static XDocument GetPropsXml<T>(T properties)
        {
            XDocument propsXml = new XDocument();
            using (XmlWriter writer = propsXml.CreateWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, properties);
            }
            return propsXml;
        }

        /// <summary>
        /// One ScriptInfo per script, in the same order, with the script properties as XML.
        /// </summary>
        public static List<ScriptInfo> GetScriptInfo(List<ServerScriptEntity> scripts)
        {
            return scripts.Select(script => new ScriptInfo
            {
                ScriptBlob = script.ScriptBlob,
                ScriptProps = GetPropsXml(script.ScriptProps)
            }).ToList();
        }
    }
}
