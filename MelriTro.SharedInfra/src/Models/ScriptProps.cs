/*
 * Holds a script's name, type, creation mode and output mode, each as plain text.
 */
namespace MelriTro.SharedInfra.Models
{
    public class ScriptProps
    {
        public string ScriptName { get; set; }

        public string ScriptType { get; set; }

        public string CreationMode { get; set; }

        public string OutputMode { get; set; }
    }
}
