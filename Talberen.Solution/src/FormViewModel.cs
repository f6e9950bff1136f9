/*
 * Represents a named form view that owns a collection of layouts and remembers which one is the
 * default. Layouts are added and looked up through FormViewLayoutModelCollection, by indexer
 * values, signature or Id. The first layout added becomes the default unless one is already set.
 * DeserializationSetup must run after deserializing so that the layout collection gets its own
 * setup call.
 */
using System;
using System.Diagnostics;

namespace Talberen.Solution
{
	public class FormViewModel : GuidIdentifiableCommon, IFormViewModel, IGuidIdentifiable
	{
		private string name;
		private FormViewLayoutModelCollection layouts = new FormViewLayoutModelCollection();
		private Guid defaultFormViewLayoutId;

		public FormViewModel() 
		{
		}

		public FormViewModel(string theName) : this()
		{
			Debug.Assert(theName != null);
			this.name = theName;
		}

		internal void DeserializationSetup()
		{
			this.Layouts.DeserializationSetup();
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public FormViewLayoutModelCollection Layouts
		{
			get { return layouts; }
			set { layouts = value; }
		}

		public Guid DefaultFormViewLayoutId
		{
			get { return defaultFormViewLayoutId; }
			set { defaultFormViewLayoutId = value; }
		}

		public string GetName()
		{
			return name;
		}
		
		public IFormViewLayoutModel[] GetLayouts()
		{
			return layouts.ToArray();
		}

		internal void AddLayout(FormViewIndexerValueCollection theIndexers, FormViewLayoutModel theModel)
		{
			// Guid.Empty means there is no default yet, so only the first layout added is chosen
			// and later calls keep it.
			if (this.defaultFormViewLayoutId == Guid.Empty)
			{
				this.defaultFormViewLayoutId = theModel.Id;
			}
			this.layouts.AddLayout(theIndexers, theModel);
		}

        public IFormViewLayoutModel GetDefaultLayout()
        {
            IFormViewLayoutModel model = null;

            // Returns null while the default Id is still Empty, that is, before any layout has
            // been added.
            if (this.defaultFormViewLayoutId != Guid.Empty)
            {
                model = this.layouts.GetFormViewLayoutById(this.defaultFormViewLayoutId);
            }

            return model;
        }

		internal IFormViewLayoutModel GetFormViewLayoutBySignature(string theSignature)
		{
            IFormViewLayoutModel model = this.layouts.GetFormViewLayoutBySignature(theSignature);
			
			return model;
		}

        internal IFormViewLayoutModel GetFormViewLayoutById(Guid theId)
        {
            IFormViewLayoutModel model = this.layouts.GetFormViewLayoutById(theId);

            return model;
        }

		internal void DeleteFormViewLayout(Guid theId)
		{
			this.layouts.DeleteLayout(theId);
		}
	}
}
