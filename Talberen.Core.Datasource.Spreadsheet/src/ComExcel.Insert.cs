/*
 * Inserts a row above every row named in the list on the RowSourceName worksheet by building one
 * combined range and calling Insert on it once. Excel's Union takes at most 30 arguments, so the
 * entries are unioned 30 at a time, and each batch result goes into a second 30-slot array. When
 * that array fills, it is folded into slot 0. Any argument slot not in use holds Type.Missing so
 * Union treats it as omitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        #region For SelectedCellsOnly
        public override void Insert(List<string> lstSelectedCells)
        {
            
            // Any COM or binding failure reaches the caller.
            try
            {
                // For Insert Entire Row Feature
                var arrParamList1 = new object[30];
                // Every slot starts as Type.Missing, so a batch of fewer than 30 rows passes only
                // its real ranges to Union.
                for (int counter = 0; counter < 30; counter++)
                {
                    arrParamList1[counter] = Type.Missing;
                }

                // This second array holds one union per batch, with slot 0 also carrying any
                // earlier folded result.
                var arrParamList2 = new object[30];
                for (int counter = 0; counter < 30; counter++)
                {
                    arrParamList2[counter] = Type.Missing;
                }

                // Index of the last batch: 65 entries give (65-1)/30 = 2, so the loop runs for
                // batches 0, 1 and 2, holding 30, 30 and 5 entries.
                int count = (lstSelectedCells.Count - 1) / 30;
                // True only for at most 30 entries, where the single batch union in slot 0 is
                // already the whole result.
                bool imflag = count == 0;
                int slot = 0;
                for (int i = 0; i <= count; i++)
                {
                    // When all 30 slots hold batch unions, they are combined into slot 0.
                    if (slot == 30)
                    {
                        arrParamList2[0] = excelApp.Union(
                            arrParamList2[0], arrParamList2[1], arrParamList2[2], arrParamList2[3], arrParamList2[4],
                            arrParamList2[5], arrParamList2[6], arrParamList2[7], arrParamList2[8], arrParamList2[9],
                            arrParamList2[10], arrParamList2[11], arrParamList2[12], arrParamList2[13], arrParamList2[14],
                            arrParamList2[15], arrParamList2[16], arrParamList2[17], arrParamList2[18], arrParamList2[19],
                            arrParamList2[20], arrParamList2[21], arrParamList2[22], arrParamList2[23], arrParamList2[24],
                            arrParamList2[25], arrParamList2[26], arrParamList2[27], arrParamList2[28], arrParamList2[29]);
                        // Slot 0 keeps the folded union, and slots 1 to 29 are cleared so the next
                        // batch results start fresh after it.
                        for (int counter = 1; counter < 30; counter++)
                        {
                            arrParamList2[counter] = Type.Missing;
                        }
                        slot = 1;
                    }
                    List<string> iList = lstSelectedCells.Skip(i * 30).Take(30).ToList();
                    for (int j = 0; j < iList.Count; j++)
                    {
                        // An entry such as "7" becomes the address "7:7", the whole of row 7.
                        arrParamList1[j] = mobjWorkbook.Worksheets[RowSourceName].Range(iList[j] + ":" + iList[j]);
                    }

                    arrParamList2[slot] = excelApp.Union(
                        arrParamList1[0], arrParamList1[1], arrParamList1[2], arrParamList1[3], arrParamList1[4],
                        arrParamList1[5], arrParamList1[6], arrParamList1[7], arrParamList1[8], arrParamList1[9],
                        arrParamList1[10], arrParamList1[11], arrParamList1[12], arrParamList1[13], arrParamList1[14],
                        arrParamList1[15], arrParamList1[16], arrParamList1[17], arrParamList1[18], arrParamList1[19],
                        arrParamList1[20], arrParamList1[21], arrParamList1[22], arrParamList1[23], arrParamList1[24],
                        arrParamList1[25], arrParamList1[26], arrParamList1[27], arrParamList1[28], arrParamList1[29]);
                    slot++;

                    // Clearing is needed because a shorter later batch would otherwise still pass
                    // the tail ranges left over from the previous batch.
                    for (int counter = 0; counter < 30; counter++)
                    {
                        arrParamList1[counter] = Type.Missing;
                    }
                }

                dynamic objResult;
                // With several batches, the filled slots are unioned once more, and the unused
                // slots stay Type.Missing.
                if (!imflag)
                {
                    objResult = excelApp.Union(
                        arrParamList2[0], arrParamList2[1], arrParamList2[2], arrParamList2[3], arrParamList2[4],
                        arrParamList2[5], arrParamList2[6], arrParamList2[7], arrParamList2[8], arrParamList2[9],
                        arrParamList2[10], arrParamList2[11], arrParamList2[12], arrParamList2[13], arrParamList2[14],
                        arrParamList2[15], arrParamList2[16], arrParamList2[17], arrParamList2[18], arrParamList2[19],
                        arrParamList2[20], arrParamList2[21], arrParamList2[22], arrParamList2[23], arrParamList2[24],
                        arrParamList2[25], arrParamList2[26], arrParamList2[27], arrParamList2[28], arrParamList2[29]);
                }
                else
                {
                    objResult = arrParamList2[0];
                }

                // -4121 = xlShiftDown
                objResult.Insert(-4121, 0);
            }
            catch { throw; }
           


        }
    #endregion
}
}
