/*
 * Pairs a two-dimensional cell value grid with its column count.
 */
namespace Talberen.Core.ClientData.DataSource
{
    public class UsedRangeInfo
    {
        public object[,] UsedRangeValues { get; set; }
        public int ColumnCount { get; set; }
    }
}
