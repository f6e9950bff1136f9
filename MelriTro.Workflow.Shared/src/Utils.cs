/*
 * Static helpers handle file locations, data-URL images, XML text and quoted argument lists.
 * GetTemporaryDirectory creates a randomly named folder under the fixed root. ParseArguments
 * builds on SplitQuoted, which splits comma-separated text while keeping quoted runs whole, and
 * turns name=value tokens into a Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

namespace MelriTro.Workflow.Shared
{
	public class Utils
	{
		public static String getDocumentRoot()
		{
			string settingsroot = "c:\\Talberen\\Solutions";
			return settingsroot ?? Path.GetTempPath();
		}

		public static string GetTemporaryDirectory()
		{
			string tempDirectory = Path.Combine(getDocumentRoot(), Path.GetRandomFileName());
			Directory.CreateDirectory(tempDirectory);
			return tempDirectory;
		}

		/// <summary>
		/// Accepts only "data:&lt;type&gt;;base64,&lt;payload&gt;", and any other layout throws,
		/// including a payload containing ';' or ','. A size with both sides positive crops the
		/// decoded bytes.
		/// </summary>
		public static byte[] getImageBytesFromDataURL(String imgStringURL, Size size)
		{
			string[] headerContent = imgStringURL.Split(';');
			if (headerContent.Length == 2)
			{
				string[] headerParts = headerContent[0].Split(':');
				if (headerParts.Length == 2 && headerParts[0].Equals("data"))
				{
					string[] contentParts = headerContent[1].Split(',');
					if (contentParts.Length == 2)
					{
						if (contentParts[0].Equals("base64", StringComparison.OrdinalIgnoreCase)) {
							byte[] result = Convert.FromBase64String (contentParts [1]);
							if (size.Width > 0 && size.Height > 0) {
								result = SharedInfra.Services.Utils.cropImage (result, size);
							}
							return result;
						}
						else
							throw new Exception("unknown binary encoding format: " + contentParts[0]);
					}
				}
			}
			throw new Exception("Invalid imgStringURL: " + imgStringURL);
		}
		public static String GetString(XmlNode theNode, bool theIndent)
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
			if (theIndent)
			{
				xmlWriter.Formatting = Formatting.Indented;
			}
			else
			{
				xmlWriter.Formatting = Formatting.None;
			}
			theNode.WriteTo(xmlWriter);
			xmlWriter.Close();
			return stringWriter.ToString();
		}

		public static String ReadFile(String theFilename)
		{
			try
			{
				using (StreamReader sr = new StreamReader(theFilename))
				{
					return sr.ReadToEnd();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// One surrounding quote is stripped and each token is cut at its first '='. Keys are
		/// lower-cased, tokens without '=' are dropped, and a later duplicate overwrites an earlier
		/// one, so a=1,"B=x,y" gives a to 1 and b to x,y.
		/// </summary>
		public static Hashtable ParseArguments(String theArguments)
		{
			String[] args = SplitQuoted(theArguments);
			Hashtable result = new Hashtable();
			for (int i = 0, n = args.Length; i < n; i++)
			{
				String arg = args[i];
				if (arg.StartsWith("\""))
				{
					arg = arg.Substring(1);
				}
				if (arg.EndsWith("\""))
				{
					arg = arg.Substring(0, arg.Length - 1);
				}
				int equals = arg.IndexOf("=");
				if (equals != -1)
				{
					result[arg.Substring(0, equals).ToLower()] = arg.Substring(equals + 1);
				}
			}
			return result;
		}

		public static String[] SplitQuoted(String theText)
		{
			return SplitQuoted(theText, false);
		}

		public static String[] SplitQuoted(String theText, bool includeQuotes)
		{
			return SplitQuoted(theText, ",", "\"\"", includeQuotes);
		}

		public static String[] SplitQuoted(String theText, String theSeparator)
		{
			return SplitQuoted(theText, theSeparator, "\"\"", false);
		}

		public static String[] SplitQuoted(String theText, String theSeparator, String theQuotes)
		{
			return SplitQuoted(theText, theSeparator, theQuotes, false);
		}

		/// <summary>
		/// theQuotes' first and last characters open and close a quoted run, which may contain
		/// separators. theSeparator goes unescaped into a character class, so each of its
		/// characters separates. Empty fields yield no token, and unquoted tokens keep trailing
		/// spaces, so " a ,,b" gives "a " and "b".
		/// </summary>
		public static String[] SplitQuoted(String theText, String theSeparator, String theQuotes, bool includeQuotes)
		{
			List<String> result = new List<String>();
			String fb = System.Text.RegularExpressions.Regex.Escape(theQuotes.Substring(0, 1));
			String ef = System.Text.RegularExpressions.Regex.Escape(theQuotes.Substring(theQuotes.Length - 1, 1));
			String r = "\\s*(" + fb + "([^" + ef + "]*)" + ef + "|([^" + theSeparator + "]+))\\s*";
			System.Text.RegularExpressions.RegexOptions ro = System.Text.RegularExpressions.RegexOptions.None;
			System.Text.RegularExpressions.MatchCollection mc = System.Text.RegularExpressions.Regex.Matches(theText, r, ro);
			foreach (System.Text.RegularExpressions.Match m in mc)
			{
				// Group 3 holds an unquoted token; when it is empty the match was quoted, and
				// includeQuotes picks the run with its quotes (group 1) or only its inside (group
				// 2).
				String s = m.Groups[3].Value;
				if (s == null || s.Length == 0)
				{
					if (includeQuotes)
					{
						result.Add(m.Groups[1].Value);
					}
					else
					{
						result.Add(m.Groups[2].Value);
					}
				}
				else
				{
					result.Add(s);
				}
			}
			return result.ToArray();
		}
	}
}
