/*
 * Holds a three-part major.minor.build version both as numbers and as text. The numeric
 * constructor builds the text from the parts, for example 2, 5 and 117 give "2.5.117". The string
 * constructor keeps the text as given and parses the parts from it.
 */
using System;

namespace Talberen.Solution
{
    public class SolutionVersion
    {
        public SolutionVersion(int theMajorVersion, int theMinorVersion, int theBuild)
        {
            majorVersion = theMajorVersion;
            minorVersion = theMinorVersion;
            build = theBuild;
            version = theMajorVersion.ToString() + "." +
                theMinorVersion.ToString() + "." +
                theBuild.ToString();
        }

        public SolutionVersion(string theVersion)
        {
            System.Diagnostics.Debug.Assert(theVersion != null);
			// Asserts run only in debug builds. In release, a string with fewer than three parts
			// makes the indexing below throw, and the catch logs that exception and rethrows it.
			string[] version = theVersion.Split('.');
			System.Diagnostics.Debug.Assert(version != null);
            System.Diagnostics.Debug.Assert(version.Length == 3);
            this.version = theVersion;
			try
			{
				// Each part goes through int.Parse, so "2.05.3" gives minor 5 while ToString still
				// returns "2.05.3"; a non-numeric part throws FormatException.
				majorVersion = int.Parse(version[0]);
				minorVersion = int.Parse(version[1]);
				build = int.Parse(version[2]);
			}
			catch (Exception e)
			{
                logger.Error("Exception thrown {0}", e.Message);
                System.Diagnostics.Debug.Assert(false);
				throw;
			}
		}

		/// <summary>
		/// Leaves all parts at zero and the text null, so ToString returns null.
		/// </summary>
		public SolutionVersion()
		{
		}

        /// <summary>
        /// Returns the text fixed at construction; the property setters do not change it.
        /// </summary>
        public override string ToString()
        {
            return version;
        }

        public int MajorVersion
        {
            get { return majorVersion; }
			set { majorVersion = value; }
		}
        public int MinorVersion
        {
            get { return minorVersion; }
			set { minorVersion = value; }
		}
        public int Build
        {
            get { return build; }
			set { build = value; }
		}

        private int majorVersion;
        private int minorVersion;
        private int build;
        private string version;
        /// <summary>
        /// Static logger named after this class's full type name.
        /// </summary>
        private static ZenteVex.SVCore.SVLogger logger = ZenteVex.SVCore.SVLogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
    }
}
