/*
 * Static helpers shared across the services: mapping simple type names to XSD types, building and
 * walking XPath expressions over XML schema documents, and turning text into identifiers,
 * script-escaped strings or element names. Other helpers read and write text files, do XML
 * serialization, crop images, build SQL connection strings and sample host CPU and memory figures.
 * The methods keep no state and need no call order, though a few call each other: GetXPath climbs
 * with GetXPathParent, GetFullPath recurses through GetFullPathInternal, and GetUniqueIdentifier
 * passes its hash through HtmlizeBase64. GetIPAddress, GetCpuUsage and GetMemoryUsage swallow any
 * exception and return a fallback value.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Diagnostics;
using MelriTro.SharedInfra.Services;
using System.Drawing;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Net.Sockets;

namespace MelriTro.SharedInfra.Services
{
    /// <summary>
    /// Holds only static members, so callers use it through the type name; the one constant is the
    /// extension that FormZombieFileName appends.
    /// </summary>
    public class Utils
    {
        public const string FormZombieFileExtension = ".fz";

        /******************** XML ***********************/

        public static string convertDataType(string s)
        {
            // Matching is exact and case-sensitive; any other name, including null, falls through
            // to "xsd:string".
            if (s == "date")
                return "xsd:date";
            else if (s == "long")
                return "xsd:integer";
            else if (s == "double")
                return "xsd:double";
            else
                return "xsd:string";
        }

        public static string getMaxLengthValue(string s)
        {
            // Returns the limit as text, not a number: "text" gives "255", "longtext" gives
            // "4096", and every other value, null included, gives "20".
            if (s == "text")
                return "255";
            else if (s == "longtext")
                return "4096";
            else
                return "20";
        }

        public static string ReplaceKeys(string theOriginal, Hashtable theReplacements)
        {
            string lResult = theOriginal;
            // Each key becomes a "{{key}}" placeholder and every occurrence is replaced; for
            // example "Hi {{who}}" with who mapped to "all" gives "Hi all". Keys and values must
            // be strings, or the loop variable and cast throw. Hashtable enumeration order is
            // unspecified, so if a value itself contains another placeholder, whether that one is
            // also replaced depends on the order.
            foreach (string lKey in theReplacements.Keys)
            {
                lResult = lResult.Replace("{{" + lKey + "}}", (string)theReplacements[lKey]);
            }
            return lResult;
        }

        public static string XmlEscape(string unescaped)
        {
            // SecurityElement.Escape turns the five XML special characters <, >, &, " and ' into
            // their entity forms.
            return System.Security.SecurityElement.Escape(unescaped);
        }
        
        public static string escapeNS(string s)
        {
            // The index is inserted only when no indexed form appears anywhere in the string; for
            // example "my:Repeating_Content/my:Field" becomes "my_Repeating_Content[0].my_Field".
            if (s.IndexOf("Repeating_Content[") == -1)
                s = s.Replace("Repeating_Content", "Repeating_Content[0]");
            return s.Replace(':', '_').Replace('/', '.');
        }

        public static string GetTemporarytmpDir()
        {
            // GetRandomFileName gives a random name under the temp path and the directory is
            // created at once; nothing here removes it, so deleting it is left to the caller.
            string tmpDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            DirectoryInfo tmpDirInfo = Directory.CreateDirectory(tmpDir);
            return tmpDir;
        }

        public static string ReadFile(string theFilename)
        {
            try
            {
                using (StreamReader lReader = new StreamReader(theFilename))
                {
                    // The whole file is read into memory; the using block closes the reader even
                    // when reading throws, and the catch passes any error on unchanged.
                    return lReader.ReadToEnd();
                }
            }
            catch (System.Exception lError)
            {
                throw;
            }
        }

        public static string GetString(XmlNode theNode, bool theIndent)
        {
            StringWriter lSw = new StringWriter();
            // The XmlTextWriter writes into the StringWriter, and Close flushes it, so ToString
            // must come after Close to see the full markup.
            XmlTextWriter lTw = new XmlTextWriter(lSw);
            if (theIndent)
            {
                lTw.Formatting = System.Xml.Formatting.Indented;
            }
            else
            {
                lTw.Formatting = System.Xml.Formatting.None;
            }
            // WriteTo writes the node itself together with its children, not only its inner
            // content.
            theNode.WriteTo(lTw);
            lTw.Close();
            return lSw.ToString();
        }

        public static string GetString(XmlNode theNode)
        {
            // Same as the two-argument overload with indentation off.
            return GetString(theNode, false);
        }

        public static XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);

            // Only prefixed declarations on the root element are registered; a default "xmlns"
            // without a colon and declarations on descendant elements are not. The text after the
            // six characters of "xmlns:" is the prefix, so xmlns:xsd becomes prefix "xsd".
            foreach (XmlAttribute att in xmlDoc.DocumentElement.Attributes)
            {
                if (att.Name.IndexOf("xmlns:") == 0)
                {
                    string prefix = att.Name.Substring(6);
                    ns.AddNamespace(prefix, att.Value);
                }
            }

            return ns;
        }

        /******************** File helpers ***********************/

        public static void WriteFile(string theFilename, string theContents)
        {
            try
            {
                // StreamWriter creates the file or overwrites an existing one, writing UTF-8; the
                // using block closes it even if writing throws.
                using (StreamWriter lWriter = new StreamWriter(theFilename))
                {
                    lWriter.Write(theContents);
                }
            }
            catch (System.Exception lError)
            {
                throw;
            }
        }

        /******************** XML helpers ***********************/

        public static string locateParentElementNodeName(XmlNode node)
        {
            // The walk starts at the node's parent, so the node itself is never matched; it
            // returns null at the document node or when a detached node runs out of parents. The
            // match is on the literal qualified name "xsd:element", so a schema written with
            // another prefix gives null.
            while (node.ParentNode != null)
            {
                node = node.ParentNode;
                if (node.NodeType == XmlNodeType.Document)
                {
                    break;
                }
                if ((node.NodeType == XmlNodeType.Element) && (node.Name.Equals("xsd:element")))
                {
                    return ((XmlElement)node).GetAttribute("name");
                }
            }
            return null;

        }

        public static string ScriptEncode(string str)
        {
            // Null comes back as null; the builder starts with room for 255 characters and grows
            // as needed.
            if (str == null)
                return null;

            System.Text.StringBuilder builder = new System.Text.StringBuilder(255);

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                if (c <= 255)
                {
                    switch (c)
                    {
                        case '\r':
                            builder.Append("\\r");
                            break;
                        case '\n':
                            builder.Append("\\n");
                            break;
                        case '"':
                            builder.Append("\\u0022");
                            break;
                        case '\'':
                            builder.Append("\\u0027");
                            break;
                        case '+':
                            builder.Append("\\u002b");
                            break;
                        case '<':
                            builder.Append("\\u003c");
                            break;

                        case '>':
                            builder.Append("\\u003e");
                            break;

                        case '\\':
                            builder.Append("\\\\");
                            break;

                        default:
                            builder.Append(c);
                            break;
                    }
                }
                else //use uXXXX encoding
                {
                    builder.Append("\\u");
                    int highByte = c >> 8;
                    if (highByte >= 16)
                        builder.Append(highByte.ToString("X", CultureInfo.InvariantCulture));
                    else
                        builder.Append("0" + highByte.ToString("X", CultureInfo.InvariantCulture));

                    int lowByte = c & 255;
                    if (lowByte >= 16)
                        builder.Append(
                        lowByte.ToString("X", CultureInfo.InvariantCulture));
                    else
                        builder.Append("0" + lowByte.ToString("X", CultureInfo.InvariantCulture));
                }
            }
            return builder.ToString();
        }

        public static string GetViewFilename(int theMsxmlVersion, string theFilename)
        {
            string lResult = theFilename;
            // Only version 6 changes the name: "_6" goes before the last dot, so "view.xsl"
            // becomes "view_6.xsl"; a name with no dot is returned unchanged.
            if (theMsxmlVersion == 6)
            {
                int lPos = lResult.LastIndexOf(".");
                if (lPos != -1)
                {
                    lResult = lResult.Substring(0, lPos) + "_6" + lResult.Substring(lPos);
                }
            }
            return lResult;
        }

        private static string GetFullPathInternal(XmlNode theNode)
        {
            string lResult = "";
            if (theNode != null)
            {
                // Recursion stops at the document's child or at a node with no parent, and names
                // are joined with "/", so GetFullPath yields paths like "/root/child/leaf". A null
                // node gives an empty string, which GetFullPath turns into "/".
                if ((theNode.ParentNode == null) || (theNode.ParentNode == theNode.OwnerDocument))
                {
                    lResult = theNode.Name;
                }
                else
                {
                    lResult = GetFullPathInternal(theNode.ParentNode) + "/" + theNode.Name;
                }
            }
            return lResult;
        }

        public static string GetFullPath(XmlNode theNode)
        {
            return "/" + GetFullPathInternal(theNode);
        }

        public static string GetXPath(XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager, string thePrefix, XmlNode theElementNode)
        {
            string lResult;
            // The element must carry a name attribute, or this line throws; the starting name is
            // seeded into the visited set so a reference chain leading back to it also ends the
            // climb.
            string lchildName = theElementNode.Attributes["name"].Value;

            lResult = thePrefix + ":" + lchildName;
            Hashtable lVisited = new Hashtable();
            lVisited[lchildName] = true;

            while (true)
            {
                // Follows only the first element that references the current name. Each pass
                // climbs one level, and the loop ends when nothing references the name, the
                // reference has no named parent element, or a name repeats. For
                // example, Item referenced inside Order, which nothing references, gives
                // "/p:Order/p:Item".
                XmlNode ref_x = theXmlDocument.SelectSingleNode("//xsd:element[@ref='" + thePrefix + ":" + lchildName + "']", theNamespaceManager);
                if (ref_x != null)
                {
                    string xpath = GetXPathParent(ref_x);
                    // The parent's name becomes the name looked up on the next pass, and its
                    // prefixed form goes in front of the path built so far.
                    if (xpath != null && !lVisited.Contains(xpath))
                    {
                        lVisited[xpath] = true;
                        lchildName = xpath;
                        lResult = thePrefix + ":" + xpath + "/" + lResult;
                    }
                    else
                    {
                        // Each of the two exits adds the leading "/" once, making the result an
                        // absolute path.
                        lResult = "/" + lResult;
                        break;
                    }
                }
                else
                {
                    lResult = "/" + lResult;
                    break;
                }
            }
            return lResult;
        }

        private static string GetXPathParent(XmlNode theNode)
        {
            // Unlike locateParentElementNodeName, this does not stop at the document node; it
            // climbs until ParentNode is null and returns null if no ancestor is named
            // "xsd:element". A matched element must have a name attribute.
            string lResult = null;
            while (theNode != null)
            {
                theNode = theNode.ParentNode;
                if (theNode != null && theNode.Name == "xsd:element")
                {
                    lResult = theNode.Attributes["name"].Value;
                    break;
                }
            }
            return lResult;
        }

        public static string FormZombieFileName(string theFormCacheDirectory, string theViewName)
        {
            // A backslash is added only when neither side supplies one, so "cache" and "view1"
            // give "cache\view1.fz"; when both sides supply one, both are kept.
            if ((theFormCacheDirectory.EndsWith("\\") == false) && (theViewName.StartsWith("\\") == false))
            {
                theFormCacheDirectory += "\\";
            }
            string lFormZombieFilename = theFormCacheDirectory + theViewName + FormZombieFileExtension;

            return lFormZombieFilename;
        }

        public static string Serialize(Type theType, object o)
        {
            // The serializer writes into the writer, which is closed before its text is read back.
            System.Xml.Serialization.XmlSerializer lSerializer = new System.Xml.Serialization.XmlSerializer(theType);
            Utf8StringWriter lStringWriter = new Utf8StringWriter();

            lSerializer.Serialize(lStringWriter, o);
            lStringWriter.Close();
            return lStringWriter.ToString();
        }

        public static object Deserialize(Type theType, string theXml)
        {
            object lResult = null;
            // Null or empty input returns null without building a serializer; the caller casts the
            // result to the expected type.
            if ((theXml != null) && (theXml.Length > 0))
            {
                StringReader lStringReader = new StringReader(theXml);
                System.Xml.Serialization.XmlSerializer lSerializer = new System.Xml.Serialization.XmlSerializer(theType);
                lResult = lSerializer.Deserialize(lStringReader);
            }
            return lResult;
        }

        public static string getXPathName(string xpath)
        {
            // Returns the text after the last "/", so "/my:a/my:b" gives "my:b"; a string without
            // "/" comes back whole and a trailing "/" gives an empty string.
            string[] nameArray = xpath.Split(new char[] { '/' });

            int index = nameArray.Length - 1;
            return nameArray[index];
        }

        /******************** Identifier Generation ***********************/

        public static string GetIdentifier(string theName)
        {
            StringWriter lOutput = new StringWriter();
            for (int i = 0; i < theName.Length; i++)
            {
                char lChar = theName[i];
                // Char.IsLetterOrDigit accepts any Unicode letter or digit, so "Prénom 2" becomes
                // "Prénom_2"; every other character turns into one underscore.
                if ((lChar != '_') && (Char.IsLetterOrDigit(lChar) == false))
                {
                    lChar = '_';
                }
                lOutput.Write(lChar);
            }
            lOutput.Close();
            return lOutput.ToString();
        }

        public static string MakeIdentifier(string theField)
        {
            // Only colons, slashes and spaces are replaced, so "my:group/first name" gives
            // "my_group_first_name"; other punctuation stays.
            return theField.Replace(":", "_").Replace("/", "_").Replace(' ', '_');
        }

        public static string ProcessFieldSetValues(string theValue, string theXmlPrefix)
        {
            // Each comma-separated entry is trimmed; one not starting with "/" gets the prefix if
            // it has none, then "//". With prefix "p", "name, my:age, /root/x" becomes
            // "//p:name,//my:age,/root/x".
            string[] lFields = theValue.Split(',');
            for (int i = 0; i < lFields.Length; i++)
            {
                theValue = lFields[i];
                theValue = theValue.Trim();
                if (theValue.StartsWith("/") == false)
                {
                    if (theValue.IndexOf(":") == -1)
                    {
                        theValue = theXmlPrefix + ":" + theValue;
                    }
                    theValue = "//" + theValue;
                }
                lFields[i] = theValue;
            }
            return string.Join(",", lFields);
        }

        public static string GetUniqueIdentifier(string s)
        {
            byte[] data = Encoding.UTF8.GetBytes(s);

            // The MD5 process  
            MD5 md5 = new MD5CryptoServiceProvider();
            // MD5 gives 16 bytes, so the Base64 text is 24 characters ending in "==", which
            // HtmlizeBase64 turns into "GG"; the same input always gives the same identifier.
            byte[] result = md5.ComputeHash(data);
            string base64 = Convert.ToBase64String(result);
            base64 = HtmlizeBase64(base64);
            return base64;
        }

        public static string HtmlizeBase64(string theBase64)
        {
            string lResult = theBase64;

            // Convert all non html chars.
            lResult = lResult.Replace("/", "Z");
            // Base64 uses "+", "/" and "=" besides letters and digits; each is mapped to a fixed
            // letter, so the result holds only letters and digits.
            lResult = lResult.Replace("+", "P");
            lResult = lResult.Replace("=", "G");

            // Make sure it starts with an alphabet
            for (int i = 0; i < lResult.Length; i++)
            {
                // The first letter found moves to the front and the rest keep their order, so
                // "3aB" becomes "a3B"; a string already starting with a letter, or holding none,
                // is unchanged.
                if (Char.IsLetter(lResult[i]))
                {
                    // Put the letter at the front
                    if (i != 0)
                    {
                        lResult = new string(lResult[i], 1) + lResult.Substring(0, i) + lResult.Substring(i + 1);
                    }
                    break;
                }
            }
            return lResult;
        }

        /// <summary>
        /// Writes a cabinet directive file (options.ddf) that lists every file of a directory.
        /// </summary>
        /// <param name="theOptionsDirectory">Directory that receives the directive file and the cabinet</param>
        /// <param name="theFileDirectory">Directory whose files are listed</param>
        /// <param name="theCabFileName">Name of the cabinet file to be created</param>
        /// <returns>Path of the directive file</returns>
        public static string MakeDDFFile(string theOptionsDirectory, string theFileDirectory,
        string theCabFileName)
        {
            string lOptionsDirectory = theOptionsDirectory;
            string lDDFFile = lOptionsDirectory + "\\options.ddf";
            // The directive file always sits directly in the options directory, joined with a
            // backslash.
            if (File.Exists(lDDFFile))
            {
                File.Delete(lDDFFile);
            }
            StreamWriter lDDFileWriter = File.CreateText(lDDFFile);
            lDDFileWriter.WriteLine(".OPTION EXPLICIT ");
            lDDFileWriter.WriteLine(".Set CabinetNameTemplate=" + theCabFileName);
            lDDFileWriter.WriteLine(".Set DiskDirectoryTemplate=" + lOptionsDirectory);
            lDDFileWriter.WriteLine(".Set CompressionType=MSZIP");
            lDDFileWriter.WriteLine(".Set Compress=ON");	//ON/OFF
            lDDFileWriter.WriteLine(".Set Cabinet=ON");

            DirectoryInfo lDirInfo = new DirectoryInfo(theFileDirectory);
            FileInfo[] lFiles = lDirInfo.GetFiles("*.*");

            // Only files directly in the directory are listed, not subdirectories; each full path
            // is quoted so paths with spaces stay one entry.
            foreach (FileInfo fi in lFiles)
            {
                lDDFileWriter.WriteLine("\"" + fi.FullName + "\"");
            }
            lDDFileWriter.Close();
            return lDDFFile;
        }

        /// <summary>
        /// Crops an image to the given size from its top-left corner
        /// </summary>
        public static byte[] cropImage(byte[] origBytes, Size cropSize)
        {
            TypeConverter tc = TypeDescriptor.GetConverter(typeof(Bitmap));

            // The Bitmap TypeConverter builds the image from the raw bytes, so any format it reads
            // is accepted.
            Bitmap bitmap = (Bitmap)tc.ConvertFrom(origBytes);

            // Clamping keeps the crop rectangle inside the image; a 1000×300 request on an 800×600
            // image crops 800×300 from the top-left corner.
            cropSize.Width = Math.Min(cropSize.Width, bitmap.Width);
            cropSize.Height = Math.Min(cropSize.Height, bitmap.Height);
            
            Rectangle rect = new Rectangle(0, 0, cropSize.Width, cropSize.Height);
 
            Bitmap newImage = bitmap.Clone(rect, bitmap.PixelFormat);
            byte[] newBytes = new byte[0];
            using (var stream = new MemoryStream())
            {
                // The output is always PNG, whatever the input format; MemoryStream.ToArray still
                // returns the contents after Close.
                newImage.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Close();

                newBytes = stream.ToArray();
                
            }
            return newBytes;
        }

        public static string GetConnectionString(string server, string authType, string uid, string password, string database)
        {
            // initial string
            string connString = "Data Source=" + server + ";";

            // The "SQL" check is case-sensitive, and SQL authentication is used only when both
            // user and password are non-empty; every other case falls back to a trusted Windows
            // connection.
            if (authType.Equals("SQL") && !string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(password))
            // SQL Authentication
            {
                connString = connString + " User ID=" + uid + "; Password=" + password + ";";
            }
            else
            // Windows Authentication
            {
                connString += " Trusted_Connection=True; ";
            }

            // Add the database name, if any
            if (database != null)
            {
                // Only null skips the catalog; an empty database name still adds an empty Initial
                // Catalog entry.
                connString = connString + " Initial Catalog=" + database + ";";
            }

            return connString;
        }

        public static string ParseCurrentSchema(string connString)
        {
            // Keys are tried in order, so CurrentSchema wins over Uid; "Uid=app;CurrentSchema=s1;"
            // gives "s1". Matching is case-sensitive.
            string[] arCurrentSchemaKeys = new string[] { "CurrentSchema=", "Uid=" };
            bool found = false;

            for (int i = 0; !found && i < arCurrentSchemaKeys.Length; i++)
            {
                int currentSchemaOffset = CultureInfo.InvariantCulture.CompareInfo.IndexOf(connString, arCurrentSchemaKeys[i]);

                if (currentSchemaOffset >= 0)
                {
                    currentSchemaOffset += arCurrentSchemaKeys[i].Length;
                    int currentSchemaEnd = CultureInfo.InvariantCulture.CompareInfo.IndexOf(connString, ';', currentSchemaOffset);
                    // A key whose value has no closing ";" is passed over and the next key tried;
                    // if no key yields a value, null is returned.
                    if (currentSchemaEnd >= 0)
                    {
                        return connString.Substring(currentSchemaOffset, currentSchemaEnd - currentSchemaOffset);
                    }
                }
            }
            return null;
        }

        public static string GetIPAddress()
        {
            string ipAddress = string.Empty;
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());


                // Each IPv4 address overwrites the previous one, so the last in the host's list is
                // returned; with none, or when the lookup throws, the result is an empty string.
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = ip.ToString();
                    }

                }
            }
            catch 
            {
            }
            return ipAddress;
        }

        public static string SafeXmlNodeName(string unsafeName)
        {
            // Replace non-safe characters with underscores
            string safeName = "";

            // Check if first character is a letter
            if (!Char.IsLetter(unsafeName[0]) && unsafeName[0] != '_')
            {
                // The input must be non-empty, since its first character is read directly; a
                // leading character that is not a letter or underscore gets an extra "_" in front.
                safeName += "_";
            }
            // Every character other than a letter, digit or underscore becomes "_", so "1st name"
            // ends up as "_1st_name".
            foreach (char c in unsafeName)
            {
                if (!(Char.IsLetterOrDigit(c) || c == '_'))
                {
                    safeName += "_";
                }
                else
                {
                    safeName += c;
                }
            }

            return safeName;
        }

        public static string GetCpuUsage()
        {
            int cpu = 0;
            try
            {
                float f = 0;
                var counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                // The first NextValue on a rate counter like % Processor Time only sets a
                // baseline, so the second read a second later gives the load over that second; the
                // calling thread blocks for about a second.
                counter.NextValue();
                Thread.Sleep(1000);
                f = counter.NextValue();


                // Truncated to a whole percent; any failure, such as a missing counter, leaves
                // "0".
                cpu = (int)f;
            }
            catch
            {
            }

            return cpu.ToString();

        }

        public static string GetMemoryUsage()
        {
            int mem = 0;
            try
            {
                Process proc = Process.GetCurrentProcess();
                PerformanceCounter pf = new PerformanceCounter();
                pf.CategoryName = "Process";
                pf.CounterName = "Working Set - Private";
                pf.InstanceName = proc.ProcessName;
                // NextValue is rounded to an int and divided by 1024000 with integer division, so
                // 5,000,000 gives 4; any error returns "0".
                mem = Convert.ToInt32(pf.NextValue())/1024000;
                pf.Close();
                pf.Dispose();
            }
            catch
            {
            }
            return mem.ToString();
        }

    }
}
