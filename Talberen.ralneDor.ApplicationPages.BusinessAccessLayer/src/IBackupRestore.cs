using System.Collections;
using System.Text;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// One backup/restore item; BackupRestoreManager runs the items whose Operation is named in
    /// the "Operations" setting.
    /// </summary>
    public interface IBackupRestore
    {
        string Operation { get; }
        void Backup();
        void Restore();
    }

    /// <summary>Settings of a backup or restore run and the log it writes.</summary>
    public interface IBackupRestoreConfiguration
    {
        Hashtable ConfigurationCollection { get; set; }
        StringBuilder StringBuilderLog { get; set; }
    }
}
