/*
 * Holds the shared state of one backup or restore run: a Hashtable of settings that steps read by
 * key, and a StringBuilder that each step appends its user-facing log lines to.
 */
using System.Collections;
using System.Text;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Class to implement IBackupRestoreConfiguration interface.
    /// </summary>
    public class BackupRestoreConfiguration
        : IBackupRestoreConfiguration
    {
        #region "Private members"

        /// <summary>
        /// Keyed settings; SitePreferencesBackupRestore reads "LocaleID", "SiteURL",
        /// "BackupLocation" and "Overwrite" from it.
        /// </summary>
        private System.Collections.Hashtable configurationCollection;
        private StringBuilder stringBuilderLog;

        #endregion "Private members"

        #region "Public members"

        /// <summary>
        /// Constructor.
        /// </summary>
        public BackupRestoreConfiguration()
        {
            // Both start empty rather than null, so callers can add settings and append log text
            // at once; the setters can still replace either with null.
            configurationCollection = new Hashtable();
            stringBuilderLog = new StringBuilder();
        }

        public Hashtable ConfigurationCollection
        {
            get
            {
                return configurationCollection;
            }
            set
            {
                configurationCollection = value;
            }
        }

        public StringBuilder StringBuilderLog
        {
            get
            {
                return stringBuilderLog;
            }
            set
            {
                stringBuilderLog = value;
            }
        }
        #endregion "Public members"
    }
}
