namespace MelriTro.SharedInfra.Enums
{
	/// <summary>
	/// Library through Preferences take 0 to 3, so the value 4 is unused before LibrarySchema.
	/// </summary>
	public enum EnumKeyCategory
	{
		Library,
		Script,
		Workflow,
		Preferences,
		LibrarySchema=5,
		Email=6,
		TenantPreference = 7,
		ReferenceData  = 8,
		Authorization = 9,
		Custom = 10,
		OdcTemplate = 11,
		Shared = 12,
		// A teamspace's authorization fields are read with its preferences' category.
		AuthorzationField = Preferences,
		EmailSetting = Email,
		EmailSettings = Email
	}
}
