/*
 * Reports progress of a reference data run: the schema, workflow, runner, row range, processed row
 * count and library.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class ReferenceDataNotification
    {
        public string SchemaName { get; set; }

        public string Workflow { get; set; }

        public string Runner { get; set; }

        public int StartRow { get; set; }

        public int EndRow { get; set; }

        public int ProccessedRows { get; set; }

        public Guid LibraryId { get; set; }
    }

}
