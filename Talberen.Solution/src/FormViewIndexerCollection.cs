/*
 * Holds a list of form view indexers, exposed through Values for XML serialization. Two
 * collections are equal when they hold the same indexer Ids, regardless of order. Equals sorts
 * copies of both lists by Id and compares them pairwise. GetHashCode combines element hashes with
 * XOR, so order does not change it either.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Talberen.Solution
{

	[XmlInclude(typeof(FormViewIndexer))]
	public class FormViewIndexerCollection 
	{
		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach (FormViewIndexer formViewIndexer in formViewIndexers)
			{
				// Entries with the same Id cancel each other: a collection holding two copies of
				// one indexer hashes to 0, like an empty one.
				hashCode = hashCode ^ formViewIndexer.GetHashCode();
			}
			return hashCode;
		}
		
		public override bool Equals(object obj)
		{
			bool result = false;
			if (obj != null && obj is FormViewIndexerCollection)
			{
				FormViewIndexerCollection other = (FormViewIndexerCollection)obj;
				
				if (other.Values.Count == this.formViewIndexers.Count)
				{
					// Sorting copies leaves the stored order of both collections unchanged.
					ArrayList otherFormViewIndexerList = new ArrayList(other.formViewIndexers);
					ArrayList thisFormViewIndexerList = new ArrayList(this.formViewIndexers);

					FormViewIndexerComparer indexerCompare = new FormViewIndexerComparer();
                    otherFormViewIndexerList.Sort(indexerCompare);
                    thisFormViewIndexerList.Sort(indexerCompare);

					result = true;

					for (int i = 0, count = otherFormViewIndexerList.Count; i < count; i++)
					{
						if (!otherFormViewIndexerList[i].Equals(thisFormViewIndexerList[i]))
						{
							result = false;
							break;
						}
					}
				}
			}

			return result;
		}
		
		public void Add(FormViewIndexer index)
		{
			formViewIndexers.Add(index);
		}

		public ArrayList Values
		{
			get { return formViewIndexers; }
			set { formViewIndexers = value; }
		}

		private ArrayList formViewIndexers = new ArrayList();
	}
}
