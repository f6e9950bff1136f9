/*
 * Library models: NewLibrary adds ids, state, audit fields and two SSID values to the fields
 * inherited from NewLibraryPost.
 */
using System;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models.FR
{
	public class NewLibrary : NewLibraryPost
	{
		public Guid id { get; set; }
		public Guid TeamspaceId { get; set; }
		public Guid TenantId { get; set; }
		public EnumState state { get; set; }
		public Guid CreatedBy { get; set; }
		public string CreatedByDisplayName { get; set; }
		/// <summary>
		/// Creation date and the modification fields are nullable, so they may be absent.
		/// </summary>
		public DateTime? CreatedDate { get; set; }
		public Guid? ModifiedBy { get; set; }
		public string ModifiedByDisplayName { get; set; }
		public DateTime? ModifiedDate { get; set; }
		public Guid SSID { get; set; }
		public Guid ChildSSID { get; set; }
	}

	/// <summary>
	/// Extends NewLibrary with a PropPromotionMetadata string.
	/// </summary>
	public class LibraryWithPropertyDetails: NewLibrary
	{
		public string PropPromotionMetadata { get; set; }
	}

}
