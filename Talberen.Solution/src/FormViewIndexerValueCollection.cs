/*
 * Holds a list of indexer/value pairs and derives two strings from it that do not depend on
 * insertion order: a hex signature built from each pair's indexer id and value, and a
 * comma-separated display name. Both sort a copy of the list by indexer id first, so the same
 * pairs added in any order give the same result. FormViewLayoutModelCollection uses the signature
 * as the key for its lookups.
 */
namespace Talberen.Solution
{
   using System.Collections;
   using System.IO;

   /// <summary>
   /// Orders values by their indexer's Guid Id using CompareTo. Both arguments must be
   /// FormViewIndexerValue, or the cast throws InvalidCastException.
   /// </summary>
   class FormViewIndexerValueComparer : IComparer
   {
      #region IComparer Members

      public int Compare(object x, object y)
      {
         return ((FormViewIndexerValue)x).Indexer.Id.CompareTo(((FormViewIndexerValue)y).Indexer.Id);
      }
      #endregion

   }

   public class FormViewIndexerValueCollection
   {
      private ArrayList formViewIndexerValues = new ArrayList();

      public FormViewIndexerValueCollection()
      {
      }

      public FormViewIndexerValueCollection(FormViewIndexerValue[] theIndexerValues)
      {
         foreach (FormViewIndexerValue aValue in theIndexerValues)
         {
            Add(aValue);
         }
      }

      public void Add(FormViewIndexerValue theIndexerValue)
      {
         formViewIndexerValues.Add(theIndexerValue);
      }
      public FormViewIndexerCollection GetFormViewIndexers()
      {
         FormViewIndexerCollection result = new FormViewIndexerCollection();

         foreach (FormViewIndexerValue indexerValue in formViewIndexerValues)
         {
            result.Add(indexerValue.Indexer);
         }
         return result;
      }
      public ArrayList FormViewIndexerValues
      {
         get { return formViewIndexerValues; }
         set { formViewIndexerValues = value; }
      }

      public string GetSignature()
      {
         StringWriter s = new StringWriter();

         // Sorting a copy leaves the stored insertion order untouched.
         ArrayList orderedIndexerValues = new ArrayList(formViewIndexerValues);

         orderedIndexerValues.Sort(new FormViewIndexerValueComparer());

         foreach (FormViewIndexerValue aValue in orderedIndexerValues)
         {
            // The id and value are written back to back with no separator, and the whole string is
            // then hashed by SolutionUtility.GetHexSignature.
            s.Write(aValue.Indexer.Id.ToString());
            s.Write(aValue.ValueString);
         }
         s.Close();

         return SolutionUtility.GetHexSignature(s.ToString());
      }

      /// <summary>
      /// Returns the value of the first entry whose indexer id matches, in insertion order (this
      /// copy is not sorted). Returns null when no entry matches.
      /// </summary>
      public string GetIndexerValue(System.Guid IndexID)
      {
         string indexvalue = null;
         ArrayList orderedIndexerValues = new ArrayList(formViewIndexerValues);
         foreach (FormViewIndexerValue aValue in orderedIndexerValues)
         {
            if (aValue.Indexer.Id.Equals(IndexID))
            {
               indexvalue = aValue.ValueString;
               break;
            }
         }
         return indexvalue;
      }

      public string GetDisplayName()
      {
         string seperator = ", ";

         StringWriter s = new StringWriter();

         ArrayList orderedIndexerValues = new ArrayList(formViewIndexerValues);

         orderedIndexerValues.Sort(new FormViewIndexerValueComparer());

         foreach (FormViewIndexerValue aValue in orderedIndexerValues)
         {
            //skip empty values
            if ( string.IsNullOrEmpty(aValue.DisplayString) == false )
            {
                  s.Write(aValue.DisplayString);
                  s.Write(seperator);
            }
         }
         s.Close();

         string result = s.ToString();

         // Strips the trailing separator. For display values "Small" and "Admins", the text
         // "Small, Admins, " becomes "Small, Admins".
         if (result.Length > seperator.Length)
         {
            result = result.Substring(0, result.Length - seperator.Length);
         }
         else if ( result.Length.Equals(0) )
         {
            result = "[default]";
         }
         return result;

      }
   }
}
