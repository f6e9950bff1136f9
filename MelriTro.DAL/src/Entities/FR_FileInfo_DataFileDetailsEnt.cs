/*
 * Plain data holders with no behavior: a small file record with tenant and creator ids, and
 * library-plus-script shapes that pair a library name with one FR_FileInfo_ScriptFiles instance.
 */
using System;

namespace MelriTro.DAL.Entities
{
    public class FR_FileDetails
    {
        public Guid RefId2 { get; set; }

        public Guid TenantId { get; set; }

        public Guid CreatedBy { get; set; }

    }

    public class FR_SolutionInfo
    {
        public string LibraryName { get; set; }

        public string TeamspaceName { get; set; }

        public FR_FileInfo_ScriptFiles scriptFiles { get; set; }
    }

    public class ScripsInfowithLibName
    {
        public string LibraryName { get; set; }

        public int LibraryType { get; set; }

        public FR_FileInfo_ScriptFiles scriptFiles { get; set; }
    }

    /// <summary>
    /// Inherits LibraryName, LibraryType and scriptFiles, and adds only a bool named ObjectId.
    /// </summary>
    public class ExcelTemplates : ScripsInfowithLibName
    {

        public bool ObjectId { get; set; }
    }
}
