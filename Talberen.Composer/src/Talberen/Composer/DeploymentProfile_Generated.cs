/*
 * Holds a deployment profile with its named variants and scripts; DeploymentVariant resolves its
 * effective string by preferring a non-empty Value over DefaultValue.
 */
using System;
using System.Collections.Generic;

namespace Talberen.Composer
{ 
    public class DeploymentProfile
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string CENTRALsite { get; set; }
        public string CENTRALdomain { get; set; }
        public string CENTRALusername { get; set; }
        public string CENTRALpassword { get; set; }
        /// <summary>
        /// These are public fields rather than auto-properties, and both stay null until assigned.
        /// </summary>
        public Dictionary<string, DeploymentVariant> DeploymentVariants;
        public Dictionary<string, DeploymentScript> DeploymentScripts;
    }
    
    public class DeploymentScript
    {
        public string ScriptName { get; set; }
        public string Name { get; set; }
        public string sapServer { get; set; }
        public bool isSystemPost { get; set; }
        public string userName { get; set; }
        public string source { get; set; }
    }
    public class DeploymentVariant
    {
        public string Signature { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
        public string Source { get; set; }
        public string DefaultValue { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Returns Value when it is non-null and has at least one character, otherwise
        /// DefaultValue, which may itself be null; for example Value "" with DefaultValue "10"
        /// gives "10". FormCustomControl.getVariantValue reads Value directly and does not call
        /// this method.
        /// </summary>
        public string GetValue()
        {
            if (Value != null && Value.Length > 0) 
            {
                return Value;
            } 
            else 
            {
                return DefaultValue;
            }
        }
    }
}
