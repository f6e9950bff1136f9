using System.Collections;
using ICSharpCode.SharpZipLib.Zip;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>Zip archives on disk for backup and restore.</summary>
    public static class ZipBase
    {
        /// <summary>Zips a folder with its subfolders into zipFilePath.</summary>
        public static void CreateZip(string sourceFolder, string zipFilePath)
        {
            new FastZip().CreateZip(zipFilePath, sourceFolder, true, null);
        }

        /// <summary>Extracts zipFilePath into targetFolder.</summary>
        public static void UnzipDiskFile(string targetFolder, string zipFilePath)
        {
            new FastZip().ExtractZip(zipFilePath, targetFolder, null);
        }

        /// <summary>Zips disk files: key = entry name in the archive, value = file on disk.</summary>
        public static void ZipDiskFile(Hashtable files, string targetFileName)
        {
            using (ZipFile zip = ZipFile.Create(targetFileName))
            {
                zip.BeginUpdate();
                foreach (DictionaryEntry e in files)
                    zip.Add(e.Value.ToString(), e.Key.ToString());
                zip.CommitUpdate();
            }
        }
    }
}
