/*
 * Static helpers that hash a string to hex MD5, map SQL column type names and simple type names to
 * nullable CLR types or SQL type text, read named values from a preferences XML, create per-form
 * folders under a temp root, and build random letter strings. The only shared state is the static
 * Random field, which RandomString locks around. GetDynamicAssemblyDirectory calls
 * GetTalberenTempDirectory first, so the root folder exists before the deeper folders are created.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace MelriTro.SharedInfra.CommonFunctions
{
    public class CommonFunctions
    {
        /// <summary>
        /// The argument is hashed as text, so its UTF-8 bytes are hashed, not the bytes of a file
        /// at that path. The result is always 32 hex characters, two per hash byte. A null argument
        /// makes Encoding.GetBytes throw ArgumentNullException.
        /// </summary>
        public static string GetMD5CheckSum(string licenseFile)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Step 1, get byte array from licenseFile
            byte[] inputBytes = Encoding.UTF8.GetBytes(licenseFile);
            // Step 2, calculate MD5 hash from input
            inputBytes = md5.ComputeHash(inputBytes);
            // Step 3, convert byte array to hex string
            StringBuilder output = new StringBuilder();
            foreach (byte b in inputBytes)
            {
                // The "x2" format pads each byte to two digits, for example 10 becomes "0a", so
                // short values keep the string at a fixed length.
                output.Append(b.ToString("x2").ToLower());
            }
            string outpt = output.ToString();
            return outpt;
        }

        /// <summary>
        /// Matching ignores case through ToLower. It only matches bare names, so "nvarchar(50)" or
        /// "decimal(18,2)" falls through to string. Value types come back nullable so database
        /// nulls fit, and a null argument throws on ToLower.
        /// </summary>
        public static Type DBTypeTOSystemType(string DBType)
        {
            Type dataType;

            switch (DBType.ToLower())
            {
                case "bigint":
                    dataType = typeof(long?);
                    break;
                case "binary":
                    dataType = typeof(byte[]);
                    break;
                case "bit":
                    dataType = typeof(bool?);
                    break;
                case "char":
                    dataType = typeof(string);
                    break;
                // Both int and smallint widen to long?, the same as bigint, while tinyint below
                // stays byte?.
                case "int":
                    dataType = typeof(long?);
                    break;
                case "smallint":
                    dataType = typeof(long?);
                    break;
                case "nvarchar":
                    dataType = typeof(string);
                    break;
                case "varchar":
                    dataType = typeof(string);
                    break;
                case "nchar":
                    dataType = typeof(string);
                    break;
                case "decimal":
                    dataType = typeof(decimal?);
                    break;
                case "float":
                    dataType = typeof(double?);
                    break;
                case "money":
                    dataType = typeof(decimal?);
                    break;
                case "xml":
                    dataType = typeof(string);
                    break;
                case "date":
                    dataType = typeof(DateTime?);
                    break;
                case "datetime":
                    dataType = typeof(DateTime?);
                    break;
                case "datetime2":
                    dataType = typeof(DateTime?);
                    break;
                case "smalldatetime":
                    dataType = typeof(DateTime?);
                    break;
                case "ntext":
                    dataType = typeof(string);
                    break;
                case "text":
                    dataType = typeof(string);
                    break;
                case "tinyint":
                    dataType = typeof(byte?);
                    break;

                // Any unlisted name, for example "uniqueidentifier", maps to string.
                default:
                    dataType = typeof(string);
                    break;
            }
            return dataType;
        }
        /// <summary>
        /// Each key is looked up as a direct child element of the PreferenceModel root, and its
        /// InnerText is stored under that key. A key listed twice makes Dictionary.Add throw
        /// ArgumentException. A key with no matching element throws during the lookup instead of
        /// being skipped.
        /// </summary>
        public static Dictionary<string, string> GetByKeysFromPreferences(string Preferences, List<string> Keys)
        {

            Dictionary<string, string> dict = new Dictionary<string, string>();
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while LoadXml
            // parses the text.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(Preferences);
            foreach (string key in Keys)
            {
                // The key is joined into the XPath as it stands, so it must be a valid element
                // name. For example "Theme" selects /PreferenceModel/Theme, and only the first
                // match is used.
                XmlNode prefenceValue = xmlDocument.SelectNodes("/PreferenceModel/" + key)[0];
                dict.Add(key, prefenceValue.InnerText);
            }
            return dict;
        }

        /// <summary>
        /// Used only by RandomString. A single instance shared across calls avoids new instances
        /// seeded close together returning the same sequence.
        /// </summary>
        private static Random random = new Random();
        /// <summary>
        /// The root is the AppDomain's DynamicBase with "TalberenTemp" added, created if absent. If
        /// DynamicBase is null, Path.Combine throws ArgumentNullException.
        /// </summary>
        public static string GetTalberenTempDirectory()
        {
            string currentDirectory = AppDomain.CurrentDomain.SetupInformation.DynamicBase;

            currentDirectory = Path.Combine(currentDirectory, "TalberenTemp");
            if (!Directory.Exists(currentDirectory))
            {
                Directory.CreateDirectory(currentDirectory);
            }
            return currentDirectory;
        }

        /// <summary>
        /// Builds &lt;temp&gt;/TalberenTemp/ws/&lt;formId&gt;, so each form id gets its own folder.
        /// Repeated calls return the same path.
        /// </summary>
        public static string GetDynamicAssemblyDirectory(string formId)
        {
            string dynamicAssemblyBasePath = GetTalberenTempDirectory();
            string talberenDynamicPath = Path.Combine(dynamicAssemblyBasePath, "ws");
            if (!Directory.Exists(talberenDynamicPath))
            {
                Directory.CreateDirectory(talberenDynamicPath);
            }

            // Create a new directory with form Id
            talberenDynamicPath = Path.Combine(talberenDynamicPath, formId);
            // formId becomes one path segment, so "abc" ends up as <root>\TalberenTemp\ws\abc.
            if (!Directory.Exists(talberenDynamicPath))
            {
                Directory.CreateDirectory(talberenDynamicPath);
            }

            return talberenDynamicPath;
        }

        /// <summary>
        /// To Convert a type name to c# type.
        /// </summary>
        /// <param name="Type">type value</param>
        public static System.Type TypeNameTOSystemType(string Type)
        {
            Type dataType;

            // Only five names are recognised, ignoring case, and "integer" gives long?. Any other
            // name, like an unknown one, gives string.
            switch (Type.ToLower())
            {
                case "integer":
                    dataType = typeof(long?);
                    break;
                case "bit":
                    dataType = typeof(bool?);
                    break;
                case "decimal":
                    dataType = typeof(decimal?);
                    break;
                case "date":
                    dataType = typeof(DateTime?);
                    break;
                case "string":
                    dataType = typeof(string);
                    break;
                default:
                    dataType = typeof(string);
                    break;
            }
            return dataType;
        }

        /// <summary>
        /// This takes the same five names as TypeNameTOSystemType and gives SQL column text. For
        /// example "Integer" gives "bigint", which DBTypeTOSystemType maps back to long?, matching
        /// TypeNameTOSystemType. "string" and any unknown name both give "nvarchar(max)".
        /// </summary>
        public static string SystemTypeToDbType(string Type)
        {
            string dataType;

            switch (Type.ToLower())
            {
                case "integer":
                    dataType = "bigint";
                    break;
                case "bit":
                    dataType = "bit";
                    break;
                case "decimal":
                    dataType = "decimal";
                    break;
                case "date":
                    dataType = "date";
                    break;
                case "string":
                    dataType = "nvarchar(max)";
                    break;
                default:
                    dataType = "nvarchar(max)";
                    break;
            }
            return dataType;
        }

        /// <summary>
        /// Builds length letters, each drawn from the 52 letters in chars. A length of 0 gives an
        /// empty string, and a negative length makes Enumerable.Repeat throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            // Random is not thread-safe. ToArray forces every draw to happen inside the lock,
            // before the lock is released.
            lock (random)
            {
                return new string(Enumerable.Repeat(chars, length)
                  .Select(s => s[random.Next(s.Length)]).ToArray());
            }
        }

    }
}
