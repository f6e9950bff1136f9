using System;
using System.Diagnostics;
using System.IO;
using Talberen.Core.ClientUtility;
using Microsoft.Win32;
using static Talberen.Core.ClientUtility.UtilityFunctions;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Provides the row, column and file extension limits of an Office version.
    /// </summary>
    public class MSOfficeStructure
    {
        /// <summary>
        /// Limits are set from the installed Excel version at construction.
        /// </summary>
        public MSOfficeStructure()
        {
            this.FillStructureData();
        }

        #region Properties

        public XLVersion Version { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public string LastColumnName { get; set; }
        public string ExcelExtension { get; set; }
        public string AccessExtension { get; set; }

        #endregion
        /// <summary>
        /// Provides the reference to an instance of MSOfficeStructure for the extension provided. Makes extra checks for 2003 file types 
        /// and provides the respective structure based on the version and file type combination
        /// </summary>
        /// <param name="fileName">Filename or Full path with file name</param>
        /// <returns>Created and initialized MSOfficeStructure referrence</returns>
        public MSOfficeStructure GetStructureDataByExtension(string fileName)
        {
            MSOfficeStructure excelStructure = new MSOfficeStructure();
            if (!string.IsNullOrEmpty(fileName))
            {
                // Only an .xls extension forces the 2003 limits; other extensions follow the
                // installed version.
                string fileExtn = Path.GetExtension(fileName);
                if (fileExtn.Equals(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    excelStructure.SetOffice2003FileSettings();
                }
                else
                {
                    excelStructure.FillStructureData();
                }
            }
            return excelStructure;
        }

        /// <summary>
        /// Provides the reference to an instance of MSOfficeStructure for the extension provided. Makes extra checks for 2003 file types 
        /// and provides the respective structure based on the version and file type combination
        /// </summary>
        /// <param name="fileName">Filename or Full path with file name</param>
        /// <returns>Created and initialized MSOfficeStructure referrence</returns>
        public MSOfficeStructure GetStructureDataBySpreadsheetExtension(string fileName)
        {
            // Unlike GetStructureDataByExtension, non-.xls files always get the larger limits
            // whatever version is installed, while Version keeps the installed one.
            MSOfficeStructure excelStructure = new MSOfficeStructure();
            if (!string.IsNullOrEmpty(fileName))
            {
                string fileExtn = Path.GetExtension(fileName);
                if (fileExtn.Equals(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    excelStructure.SetOffice2003FileSettings();
                }
                else
                {
                    excelStructure.RowCount = 1048576;
                    excelStructure.ColumnCount = 16384;
                    excelStructure.LastColumnName = "XFD";
                    excelStructure.ExcelExtension = "XLSX";
                    excelStructure.AccessExtension = "ACCDB";
                }
            }
            return excelStructure;
        }

        private void FillStructureData()
        {
            Version = MSOfficeInfo.Instance.ExcelVersion;
            if (Version > XLVersion.XL2003)
            {
                this.RowCount = 1048576;
                this.ColumnCount = 16384;
                this.LastColumnName = "XFD";
                this.ExcelExtension = "XLSX";
                this.AccessExtension = "ACCDB";
            }
            else
            {
                this.RowCount = 65536;
                this.ColumnCount = 256;
                this.LastColumnName = "IV";
                this.ExcelExtension = "XLS";
                this.AccessExtension = "MDB";
            }
        }

        private void SetOffice2003FileSettings()
        {
            this.RowCount = 65536;
            this.ColumnCount = 256;
            this.LastColumnName = "IV";
            this.ExcelExtension = "XLS";
            this.AccessExtension = "MDB";
        }
    }

    /// <summary>
    /// Single shared instance holding the installed Excel version, found once and reused.
    /// </summary>
    public sealed class MSOfficeInfo
    {
        public MSOfficeInfo() { }

        // Deferred creation with thread synchronization
        static readonly Lazy<MSOfficeInfo> officeInfo = new Lazy<MSOfficeInfo>(
          () => new MSOfficeInfo());

        public static MSOfficeInfo Instance
        {
            get
            {
                return officeInfo.Value;
            }
        }

        XLVersion excelVersion = XLVersion.None;
        public XLVersion ExcelVersion
        {
            get
            {
                // None means not yet looked up; the registry is read on first use and the result
                // kept.
                if (excelVersion == XLVersion.None)
                {
                    excelVersion = GetExcelVersion();
                }
                return excelVersion;
            }
        }

        private XLVersion GetExcelVersion()
        {
            string strExcelpath = GetKeyValueString(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\excel.exe", "path", Registry.LocalMachine);

            // With no Excel path registered, the larger-limit version is assumed.
            if (string.IsNullOrEmpty(strExcelpath))
            {
                return XLVersion.XL2007;
            }
            else
            {
                // The registered path is taken as a folder ending in a separator, with the file
                // name appended.
                FileVersionInfo versInfo = FileVersionInfo.GetVersionInfo(strExcelpath + "excel.exe");
                // The file's major version number is cast straight to the version enum.
                return (XLVersion)Convert.ToInt32(versInfo.FileMajorPart.ToString());
            }
        }
    }
}
