/*
 * Defines form view indexers, identified by a Guid, and a comparer that orders them by that Guid.
 * Equality and the hash code depend on Id alone, so Name and Description never affect comparisons
 * or collection equality.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Talberen.Solution
{
	public class FormViewIndexer
	{
		private Guid id;
		private string name;
		private string description;

        public FormViewIndexer()
        {
            // Gives each new instance its own Id; a deserializer that sets Id afterwards replaces
            // it.
            id = Guid.NewGuid();
        }

        public FormViewIndexer(Guid theId, string theName, string theDescription)
		{
			this.id = theId;
			this.name = theName;
			this.description = theDescription;
		}

		public override string ToString()
		{
			return "ID: " + id + ", Name: " + name + ", Description: " + description;
		}
		
		public override bool Equals(object obj)
		{
			bool result = false;	
			if (obj != null && obj is FormViewIndexer)
			{
				result = (this.id.Equals(((FormViewIndexer)obj).Id));
			}
			
			return result;
		}
		
		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		public Guid Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}
	}

	internal class FormViewIndexerComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			// Both arguments must be FormViewIndexer instances; any other type makes the cast
			// throw.
			return ((FormViewIndexer)x).Id.CompareTo(((FormViewIndexer)y).Id);
		}
	}
}
