using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Thin wrapper over Newtonsoft.Json that uses its default settings.
    /// </summary>
    public class JsonConverter
    {
        /// <summary>
        /// Deserialize a string into an object
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="jsonString">JSON string to convert into an object</param>
        /// <returns>The object created from the JSON string</returns>
        public static T DeserializeObject<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        /// <summary>
        /// Serialize an object into a JSON string
        /// </summary>
        /// <param name="entity">The object to be converted into a JSON string</param>
        /// <typeparam name="T">object which need to be serialized</typeparam>
        /// <returns>The JSON string representation of the object</returns>
        public static string SerializeObject<T>(T entity)
        {
            return JsonConvert.SerializeObject(entity);
        }

        /// <summary>
        /// To check whether string can be parsed to JSON
        /// </summary>
        /// <param name="jsonString">String that need to be check</param>
        /// <returns> a JSON - String Converter</returns>
        public static object Parse(string jsonString)
        {
            return JToken.Parse(jsonString);
        }
    }
}
