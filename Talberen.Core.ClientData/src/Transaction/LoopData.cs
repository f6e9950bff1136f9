namespace Talberen.Core.ClientData.Transaction
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class defines Loop properties
    /// </summary>
    public class LoopData
    {
        /// <summary>
        /// Gets or sets Loop Type.
        /// </summary>
        public LoopType TypeOfLoop { get; set; }

        /// <summary>
        /// Gets or sets the Unique Id.
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// Gets or sets Header Identifer Key.
        /// </summary>
        public string HeaderIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the HeaderPanelName Key.
        /// </summary>
        public string LoopHeaderSheet { get; set; }

        /// <summary>
        /// Gets or sets LineItemPanelName Key.
        /// </summary>
        public string LineItemSheet { get; set; }

        /// <summary>
        /// Gets or sets BackupPanelName .
        /// </summary>
        public string BackupSheet { get; set; }

        /// <summary>
        /// Gets or sets the Line Item Identifier.
        /// </summary>
        public string LineItemIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the Identifier Column Key.
        /// </summary>
        public string IdColumn { get; set; }

        /// <summary>
        /// Gets or sets the value of Starting Row.
        /// </summary>
        public int StartRow { get; set; }

        /// <summary>
        /// Gets or sets the value for End Row.
        /// </summary>
        public int EndRow { get; set; }

        /// <summary>
        /// Gets or sets the value for FILTERED ROW.
        /// </summary>
        public bool IsFilteredRow { get; set; }

        /// <summary>
        /// Gets or sets the flag for splittable loop.
        /// </summary>
        public bool IsSplittableLoop { get; set; }

        /// <summary>
        /// Gets or sets the list of the Fields.
        /// </summary>
        public List<RowSourceField> Fields { get; set; }

        /// <summary>
        /// Gets or sets the list of LoopData.
        /// </summary>
        public List<LoopData> Loops { get; set; }

        /// <summary>
        /// Deep copy: lists are new, fields and sub-loops are cloned, and long-text log links are
        /// given fresh ids.
        /// </summary>
        public LoopData Clone()
        {
            var s = new LoopData();
            /// copy only the LoopData Object content using "this.MemberwiseClone()". returns a shallow copy of the LoopData Object
            s = (LoopData)this.MemberwiseClone();
            // Fresh lists, so the copy never shares a list with the source. Null lists in the
            // source become empty lists in the copy.
            s.Fields = new List<RowSourceField>();
            s.Loops = new List<LoopData>();

            if (this.Fields != null)
            {
            foreach (RowSourceField rsf in this.Fields)
            s.Fields.Add(rsf.Clone());
            }
            if (this.Loops != null)
            {

           
            foreach (LoopData ld in this.Loops)
            {
                    //'Recrusively calls clone for the the LoopData (SEction that consist of Sub Loops)
                    s.Loops.Add(ld.Clone());
            }
        }

            // Each long-text log field gets a new ID, and fields whose LogGuid pointed at the old
            // ID are moved to it. This keeps the copy's links inside the copy.
            var lstLongTxtField = s.Fields.Where(x => string.Compare(x.FieldSpecialType, "LongTextFieldWfmLog") == 0);
            foreach (var field in lstLongTxtField)
            {
                // Related fields are found by the old ID, so this has to happen before field.ID
                // changes. string.Compare counts two nulls as equal.
                var relatedFields = s.Fields.Where(x => string.Compare(x.LogGuid, field.ID) == 0);
                var newID = Guid.NewGuid().ToString();
                foreach (var item in relatedFields)
                {
                    item.LogGuid = newID;
                }

                field.ID = newID;
            }

            return s;
        }

        /// <summary>
        /// Gets or sets a Table Download Flag.
        /// </summary>
        public bool DownloadTable { get; set; }
    }
}
