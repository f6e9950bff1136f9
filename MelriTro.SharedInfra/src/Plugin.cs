/*
 * Plain data shapes that describe a plugin: its details, a map of named parameters, and regex
 * validators for each parameter, each with a message. They contain no behaviour.
 */
using System.Collections.Generic;

namespace MelriTro.SharedInfra
{
    public class PluginParameter
    {
        public string name { get; set; }
        public string description { get; set; }
        public string occurrence { get; set; }
        public string dataType { get; set; }
        public string listOfValues { get; set; }
        public bool required { get; set; }
        public bool editableName { get; set; }
        /// <summary>
        /// Each validator pairs a regex string with a message string.
        /// </summary>
        public List<PluginParameterValidator> validators { get; set; }
    }

    public class PluginParameterValidator
    {
        public string message { get; set; }
        public string regex { get; set; }
    }

    public class PluginDetails
    {
        public string name { get; set; }
        public string clsId { get; set; }
        public string helpLink { get; set; }
        public string parameterNames { get; set; }
        public string variants { get; set; }
        public string validatorClass { get; set; }
        public string validatorArguments { get; set; }
        /// <summary>
        /// Parameters are keyed by string, and each one describes its name, data type, occurrence,
        /// allowed values and validators.
        /// </summary>
        public Dictionary<string, PluginParameter> parameters { get; set; }
    }
}
