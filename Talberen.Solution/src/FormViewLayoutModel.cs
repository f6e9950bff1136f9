/*
 * Layout model that adds a single name string to the identity it inherits from
 * GuidIdentifiableCommon; nothing else is stored.
 */
namespace Talberen.Solution
{
	/// <summary>
	/// FormViewLayoutModel.
	/// </summary>
	public class FormViewLayoutModel : GuidIdentifiableCommon, IFormViewLayoutModel, IGuidIdentifiable
	{
		private string infoPathName;

		public FormViewLayoutModel()
		{
		}

		public FormViewLayoutModel(string theInfoPathName) : this()
		{
			this.infoPathName = theInfoPathName;
		}

		public string InfoPathName
		{
			get { return infoPathName; }
			set { infoPathName = value; }
		}
	}
}
