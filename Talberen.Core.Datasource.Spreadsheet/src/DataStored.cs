/*
 * Pairs a two-dimensional array of stored values with a two-dimensional array of visited flags,
 * plus start and end rows.
 */
namespace Talberen.Core.Datasource.Spreadsheet
{
    public  class DataStored
    {
        public object[,] Datastored { get; set; }
        public bool[,] Datavisited { get; set; }

        public long startrow { get; set; }

        public long endrow { get; set; }
    }
}
