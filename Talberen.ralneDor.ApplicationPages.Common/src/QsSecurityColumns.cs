/*
 * Column names for QUERY security records. There is a table, object and field identity, and texts
 * for the field and its authorization.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct QsSecurityColumns
	{
		public const string Qs_SecurityID = "Qs_SecurityID";
		public const string TableName = "TableName";
		public const string ObjectName = "ObjectName";
		public const string FieldName = "FieldName";
		public const string FieldText = "FieldText";
		public const string AuthoText = "AuthoText";
		/// <summary>
		/// The four audit columns, CreatedBy through ModifiedOn, repeat SystemUsageLevelColumns
		/// exactly.
		/// </summary>
		public const string CreatedBy = "CreatedBy";
		public const string CreatedOn = "CreatedOn";
		public const string ModifiedBy = "ModifiedBy";
		public const string ModifiedOn = "ModifiedOn";
	}
}
