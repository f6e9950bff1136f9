/*
 * Binds one layout to the indexer values that choose it. The parameterless constructor and public
 * setters let XML serialization rebuild it as an entry of FormViewLayoutModelCollection.Models.
 */
namespace Talberen.Solution
{
   using MelriTro.Solution;

   public class IndexerCollectionLayoutPair
   {
      private FormViewIndexerValueCollection indexers;
      private FormViewLayoutModel layout;

      public IndexerCollectionLayoutPair()
      {
      }

      public IndexerCollectionLayoutPair(FormViewIndexerValueCollection theIndexers, FormViewLayoutModel theLayout)
      {
         indexers = theIndexers;
         layout = theLayout;
      }

      public FormViewIndexerValueCollection Indexers
      {
         get { return indexers; }
         set { indexers = value; }
      }

      public FormViewLayoutModel Layout
      {
         get { return layout; }
         set { layout = value; }
      }
      
   }
}
