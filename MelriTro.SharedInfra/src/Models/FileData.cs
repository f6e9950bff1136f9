/*
 * Holds one stored version of data as text, with a version number, audit fields and a latest flag.
 */
using System;

namespace MelriTro.SharedInfra.Models
    {
    public class FileData
        {
            public Guid Id { set; get; }
            public Guid ScriptId { set; get; }
            public Guid? Note { set; get; }
            public string Data { set; get; }
            /// <summary>
            /// Nullable like the audit fields, so a record can lack a version number.
            /// </summary>
            public short? Version { set; get; }
            public Guid? CreatedBy { set; get; }
            public DateTime? CreatedDate { set; get; }
            public Guid? ModifiedBy { set; get; }
            public DateTime? ModifiedDate { set; get; }
            public Guid StoreId { set; get; }
            public bool IsLatest { set; get; }
        }
    }
