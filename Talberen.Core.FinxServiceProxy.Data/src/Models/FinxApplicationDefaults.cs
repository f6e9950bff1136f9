/*
 * Stores one application default as a key/value pair with an id and a byte category that defaults
 * to 0. FinxUserCentralDefaults adds a UserDefaults object that Json.NET skips both when
 * serializing and when deserializing.
 */
using Newtonsoft.Json;
using System;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class FinxApplicationDefaults
    {
        public System.Guid ApplicationDefaultsId { get; set; }
        private byte category = 0;
        public byte Category
        {
            get
            {
                return category;
            }

            set
            {
                category = value;
            }
        }
        public string KeyName { get; set; }
        public string KeyValue { get; set; }
    }
    public class FinxUserCentralDefaults : FinxApplicationDefaults
    {
        [JsonIgnore]
        public UserCentralDefaults UserDefaults { get; set; }  
    }
}
