/*
 * Keeps form view models in an ArrayList for serialization and in a Hashtable keyed by Id for
 * direct lookup. Add and Delete update both structures together. After deserialization only the
 * list is filled, so DeserializationSetup has to rebuild the Id table and pass the call on to each
 * view. Lookups by name or by layout Id scan the list in order and return the first match, or
 * null.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Xml.Serialization;

namespace Talberen.Solution
{
	[XmlInclude(typeof(FormViewModel))]
	public class FormViewModelCollection
	{
		private ArrayList formViewModels = new ArrayList();
		/// <summary>
		/// Private and not exposed as a property, so the serializer does not write it; it is
		/// rebuilt from formViewModels instead.
		/// </summary>
		private Hashtable idsToModels = new Hashtable();

		public FormViewModelCollection() 
		{
		}

		internal void DeserializationSetup()
		{
			foreach (FormViewModel entry in this.formViewModels)
			{
				this.idsToModels[entry.Id] = entry;
				entry.DeserializationSetup();
			}
		}

		internal FormViewModel GetFormViewByName(string theName)
		{
			Debug.Assert(theName != null);
			
			FormViewModel model = null;

			foreach (FormViewModel entry in formViewModels)
			{
				// The comparison is case-sensitive, and every model checked needs a non-null Name,
				// or this call throws.
				if (entry.Name.Equals(theName))
				{
					model = entry;
					break;
				}
			}
			return model;
		}

		internal void Add(FormViewModel theModel)
		{
			this.formViewModels.Add(theModel);
			this.idsToModels[theModel.Id] = theModel;
		}

		internal void Delete(Guid theId)
		{
			FormViewModel model = (FormViewModel)this.idsToModels[theId];

			Debug.Assert(model != null);

			this.formViewModels.Remove(model);
			this.idsToModels.Remove(theId);
		}

		internal FormViewModel GetFormViewModelByLayoutId(Guid theFormViewLayoutId)
		{
			FormViewModel model = null;

			foreach (FormViewModel form in this.formViewModels)
			{
				FormViewLayoutModel layout = (FormViewLayoutModel)form.GetFormViewLayoutById(theFormViewLayoutId);
				if (layout != null)
				{
					model = form;
					break;
				}
			}

			return model;
		}

		internal FormViewLayoutModel GetFormViewLayoutById(Guid theId)
		{
			FormViewLayoutModel model = null;

			foreach (FormViewModel form in this.formViewModels)
			{
				model = (FormViewLayoutModel)form.GetFormViewLayoutById(theId);
				if (model != null)
				{
					break;
				}
			}
			return model;
		}
		
		internal FormViewModel[] ToArray()
		{
			return (FormViewModel[])this.formViewModels.ToArray(typeof(FormViewModel));
		}

		internal FormViewModel this[int theIndex]
		{
			get { return (FormViewModel)this.formViewModels[theIndex]; }
		}

		internal FormViewModel this[Guid theId]
		{
			// Hashtable returns null for an unknown Id, so this indexer yields null rather than
			// throwing.
			get { return (FormViewModel)this.idsToModels[theId]; }
		}

		internal int Count
		{
			get { return this.formViewModels.Count; }
		}

		public ArrayList FormViewModels
		{
			get { return formViewModels; }
			set { formViewModels = value; }
		}
	}
}
