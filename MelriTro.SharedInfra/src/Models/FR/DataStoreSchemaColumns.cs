/*
 * Plain data holders: an internal record describing one column of a data store schema with audit
 * fields, and a public model carrying a downloaded document's bytes, name and creation date.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace MelriTro.SharedInfra.Models.FR
{
	internal class DataStoreSchemaColumns
	{
		public Guid Id { get; set; }
		public Guid SchemaId { get; set; }
		public string FieldName { get; set; }
		public string FieldType { get; set; }
		/// <summary>
		/// Field length is kept as a string rather than a number.
		/// </summary>
		public string FieldLength { get; set; }
		public bool AllowNulls { get; set; }
		public Guid CreatedBy { get; set; }
		public DateTime CreateDate { get; set; }
		public Guid ModifiedBy { get; set; }
		public DateTime ModifiedDate { get; set; }
	}

	public class DownloadDocumentModel{
        public byte[] Document { get; set; }
        public string Name { get; set; }
		public DateTime CreationDate { get; set; }
	}
}
