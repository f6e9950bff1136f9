namespace Talberen.Solution
{
	#region NameTemplateOverwriteBehavior

	/// <summary>
	///  Name template overwrite behavior 
	/// </summary>
	public enum NameTemplateOverwriteBehavior
	{
        /// <summary>
        /// None is not a usable behavior.
        /// </summary>
        None,       //invalid value
        PublishAll,
        PublishOnlyNew
	}

	#endregion
}
