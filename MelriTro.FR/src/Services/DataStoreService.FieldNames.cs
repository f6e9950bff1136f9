/*
 * Collects property names from JSON text by walking down to the first object it finds and listing
 * that object's properties, calling itself on each nested object or array value and prefixing what
 * comes back with the property name and a dot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.FR.Services {
    public partial class DataStoreService : IDataStoreService {
        #region Static methods
        /// <summary>
        /// The input is turned to text with ToString and parsed again, so either a JSON string or a
        /// token works; invalid JSON makes the parse throw.
        /// </summary>
        public static List<string> GetFieldNames(dynamic input) {
            List<string> fields = new List<string>();
            try {
                input = JsonConvert.DeserializeObject(input.ToString());
                input = input.Root ?? input.First ?? input;
                if (input != null) {
                    bool runAgain = true;
                    while (runAgain) {
                        // Descends through first children until an object, a plain value or an
                        // empty container is reached, so only the first element of an array is inspected.
                        input = input.First ?? input;
                        dynamic j = input.GetType() == typeof(JObject) || input.GetType() == typeof(JValue);
                        if (j || input == null || input.First == null) {
                            runAgain = false;
                        }
                    }

                    if (input.GetType() == typeof(JObject)) {
                        JObject jObj = JObject.FromObject(input);
                        // Example: for [{"x":1,"y":{"z":2}}] the loop stops at the first array
                        // element; x is added, and the call for y returns one empty name, giving
                        // ["x","y"].
                        foreach (JProperty property in jObj.Properties()) {
                            if (property.Value.GetType() == typeof(JObject) || property.Value.GetType() == typeof(JArray)) {
                                List<string> obtainedFields = GetFieldNames(property.Value.ToString());
                                if (obtainedFields != null && obtainedFields.Count() > 0) {
                                    fields.AddRange(obtainedFields.Select(n => string.IsNullOrEmpty(n) ? property.Name : $"{property.Name}.{n}"));
                                }
                            } else {
                                fields.Add(property.Name);
                            }

                        }
                    } else if (input.GetType() == typeof(JValue)) {
                        // An empty name marks a plain value; the caller replaces it with the
                        // property name alone.
                        fields.Add(string.Empty);
                    }
                }
            } catch {
                throw ;
            }
            return fields;
        }
        #endregion
    }
}
