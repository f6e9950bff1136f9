/*
 * Masks password text inside strings with asterisks or a replacement. Each method returns its
 * input unchanged when the text it searches for is absent.
 */
using System;
using System.Text;

namespace MelriTro.Workflow.Shared
{
	public class SVLogUtility
	{
		public static string HidePasswordSQLConnection(string connectionString)
		{
			// The first nine characters after the match cover "Password=". If database comes
			// first or is missing, the value is masked up to the next ';' or the end of the string.
			int passwordIndex = connectionString.IndexOf("Password", StringComparison.OrdinalIgnoreCase);
			// For "Server=s;Password=abc;Database=d", Password is at 9 and Database at 22, so
			// maskEnd is 21 and characters 18 to 20 become "***".
			int databaseIndex = connectionString.IndexOf("database", StringComparison.OrdinalIgnoreCase);
			int maskEnd = databaseIndex - 1;
			if (databaseIndex < passwordIndex)
			{
				int separatorIndex = connectionString.IndexOf(';', passwordIndex);
				maskEnd = separatorIndex > -1 ? separatorIndex : connectionString.Length;
			}
			if (passwordIndex > -1)
			{
				StringBuilder result = new StringBuilder(connectionString);
				for (int charIndex = passwordIndex + 9; charIndex < maskEnd; charIndex++)
				{
					result[charIndex] = '*';
				}
				return result.ToString();
			}
			else
			{
				return connectionString;
			}
		}

		public static string HidePasswordInTag(string stringToProcess, string whatTagNotToShow)
		{
			int passwordIndex = stringToProcess.IndexOf(whatTagNotToShow, StringComparison.OrdinalIgnoreCase);
			if (passwordIndex > -1)
			{
				int userId = stringToProcess.IndexOf(whatTagNotToShow, passwordIndex + 1, StringComparison.OrdinalIgnoreCase);
				if (userId > -1)
				{
					StringBuilder result = new StringBuilder(stringToProcess);
					for (int charIndex = passwordIndex + whatTagNotToShow.Length; charIndex < userId - 1; charIndex++)
					{
						result[charIndex] = '*';
					}
					return result.ToString();
				}
				else
					return stringToProcess;
			}
			else
				return stringToProcess;

		}

		public static string SearchAndHidePasswords(String hidePWInMe, String pwBeforeWhatString, String passwordEqualString, String replaceWith)
		{
			string processedString = hidePWInMe;
			if (pwBeforeWhatString != null && !pwBeforeWhatString.Equals("AT_THE_END"))
			{
				int passwordIndex = processedString.IndexOf(pwBeforeWhatString, StringComparison.OrdinalIgnoreCase);
				if (passwordIndex > -1)
				{
					// Looks back from the marker for the last key and replaces that whole span,
					// key included, wherever it occurs. For "user=a;pwd=xyz;host=h" with marker
					// ";host" and key "pwd=", "pwd=xyz" is replaced; spans of 137 characters or
					// more are kept.
					int possiblyPwordStart = processedString.LastIndexOf(passwordEqualString, passwordIndex);
					if (passwordIndex > -1 && possiblyPwordStart > -1 && passwordIndex > possiblyPwordStart)
					{					
						string possiblyPassword = processedString.Substring(possiblyPwordStart, passwordIndex - possiblyPwordStart);
						if (possiblyPassword.Length < 137)
						{
							processedString = processedString.Replace(possiblyPassword, replaceWith);
						}
					}
				}
			}
			else if (pwBeforeWhatString != null && pwBeforeWhatString.Equals("AT_THE_END"))
			{
				int passwordIndex = processedString.IndexOf(passwordEqualString, StringComparison.OrdinalIgnoreCase);
				if (passwordIndex > -1)
				{
					// Everything from the first key to the end is replaced, the key included.
					processedString = processedString.Replace(processedString.Substring(passwordIndex), replaceWith);
				}
			}
			return processedString;
		}
	}
}
