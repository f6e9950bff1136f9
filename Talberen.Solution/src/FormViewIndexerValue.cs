/*
 * Pairs a form view indexer with the raw string chosen for it and turns that string into display
 * text. A locale value is mapped to readable locale text, and any other value is shown as stored.
 */
namespace Talberen.Solution
{
   public class FormViewIndexerValue
   {
      private FormViewIndexer indexer;
      private string valueString;

      public FormViewIndexerValue ()
      {
      }

      public FormViewIndexerValue (FormViewIndexer theIndexer, string theValueString)
      {
         indexer = theIndexer;
         valueString = theValueString;
      }

      public FormViewIndexer Indexer
      {
         get { return indexer; }
         set { indexer = value; }
      }

      public string ValueString
      {
         get { return valueString; }
         set { valueString = value; }
      }

      public string DisplayString
      {
         get 
         {
            // Indexer must be set before this is read. The locale check relies on
            // FormViewIndexer's own Equals against the shared constant instance.
            if ( Indexer.Equals(SolutionConstants.FORM_VIEW_INDEXER_LOCALE) )
            {
               return SolutionUtility.GetLocaleDisplayTextFromCode(valueString);
            }

            else
            {
               return valueString;
            }
         }
      }
      
   }
}
