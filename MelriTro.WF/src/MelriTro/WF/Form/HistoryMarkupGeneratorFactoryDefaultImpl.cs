/*
 * Declares a history markup generator factory class whose body defines no members.
 */
using System.Xml.Xsl;
using MelriTro.Plugins;
using MelriTro.WF.Form;
using MelriTro.WF.Properties;
namespace MelriTro.WF.Form
{
	public class HistoryMarkupGeneratorFactoryDefaultImpl : IHistoryMarkupGeneratorFactory
	{
	}
}
