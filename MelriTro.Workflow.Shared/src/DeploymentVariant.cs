/*
 * Holds one variant's metadata plus a configured Value and a DefaultValue.
 */
using System;

namespace MelriTro.Workflow.Shared
{
    public class DeploymentVariant
    {
        public string Signature { get; set; }

        public string Type { get; set; }

        public string Label { get; set; }

        public string Source { get; set; }

        public string DefaultValue { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// A null or empty Value falls back to DefaultValue, so Value "" with DefaultValue "x"
        /// gives "x"; a null DefaultValue is returned as null.
        /// </summary>
        public string GetValue() {
            if (Value != null && Value.Length > 0) {
                return Value;
            } else {
                return DefaultValue;
            }
        }
    }
}
