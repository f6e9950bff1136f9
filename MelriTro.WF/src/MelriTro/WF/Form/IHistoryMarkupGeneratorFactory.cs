namespace MelriTro.WF.Form
{
	/// <summary>
	/// Factory for the markup of a process history; HistoryMarkupGeneratorFactoryDefaultImpl is the default.
	/// </summary>
	public interface IHistoryMarkupGeneratorFactory
	{
	}
}
