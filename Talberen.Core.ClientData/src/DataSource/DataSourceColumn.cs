namespace Talberen.Core.ClientData.DataSource
{
    /// <summary>
    /// Defined for managing the Column of the DataSource 
    /// </summary>
    public class DataSourceColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceColumn"/> class.
        /// </summary>
        /// <param name="columnname">columnname</param>
        /// <param name="columnsize">column size</param> 
        /// <param name="columnType">columntype</param>
        public DataSourceColumn(string columnname, int columnsize, string columnType)
        {
            this.ColumnName = columnname;
            this.ColumnSize = columnsize;
            this.ColumnType = columnType;
        }

        /// <summary>
        /// This overload also sets a description. The three-argument constructor leaves
        /// ColumnDescription null.
        /// </summary>
        public DataSourceColumn(string columnname, int columnsize, string columnType, string columnDescription)
        {
            this.ColumnName = columnname;
            this.ColumnSize = columnsize;
            this.ColumnType = columnType;
            this.ColumnDescription = columnDescription;
        }

        public string ColumnDescription { get; set; }

        public string ColumnName { get; set; }

        /// <summary>
        /// ColumnSize is stored as passed, with no range check.
        /// </summary>
        public int ColumnSize { get; set; }

        public string ColumnType { get; set; }
    }
}
