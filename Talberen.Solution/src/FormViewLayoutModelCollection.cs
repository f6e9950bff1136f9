/*
 * Keeps form view layouts paired with the indexer values that select them. The pairs are held in a
 * list exposed through Models, alongside two lookup tables: layout id to layout, and indexer-value
 * signature to layout. AddLayout and both DeleteLayout overloads keep the list and the tables in
 * step. After XML deserialization only the list is filled, so DeserializationSetup must run before
 * the lookups return anything.
 */
namespace Talberen.Solution
{
   using System;
   using System.Collections;
   using System.Xml.Serialization;

   using MelriTro.Solution;

   /// <summary>
   /// Lets XML serialization write and read the IndexerCollectionLayoutPair entries held in the
   /// untyped Models list.
   /// </summary>
   [XmlInclude(typeof(IndexerCollectionLayoutPair))]

   public class FormViewLayoutModelCollection
   {
      private string viewName;    

      private ArrayList models = new ArrayList();
      /// <summary>
      /// These private tables are not serialized. They are rebuilt from models by
      /// DeserializationSetup.
      /// </summary>
      private Hashtable idsToModels = new Hashtable();
      private Hashtable signaturesToModels = new Hashtable();

      public FormViewLayoutModelCollection()
      {
      }

      public FormViewLayoutModelCollection(string theViewName)
      {
         viewName = theViewName;        
      }

      internal void DeserializationSetup()
      {
         foreach (IndexerCollectionLayoutPair aLayout in models)
         {
            idsToModels[aLayout.Layout.Id] = aLayout.Layout;
            // If two pairs share a signature, only the later layout remains in this table.
            signaturesToModels[(aLayout.Indexers).GetSignature()] = aLayout.Layout;
         }
      }

      public IFormViewLayoutModel[] ToArray()
      {
         IFormViewLayoutModel[] layouts = new IFormViewLayoutModel[models.Count];
         // The output array keeps the list order.
         for (int index = 0, len = layouts.Length; index < len; index++)
         {
            IndexerCollectionLayoutPair model = (IndexerCollectionLayoutPair)models[index];
            layouts[index] = model.Layout;
         }
         return layouts;
      }
      
      public int Count
      {
         get { return models.Count; }
      }

      internal IFormViewLayoutModel GetFormViewLayoutById(Guid theFormViewLayoutId)
      {
         return (IFormViewLayoutModel)idsToModels[theFormViewLayoutId];
      }

      internal IFormViewLayoutModel GetFormViewLayoutBySignature(string theSignature)
      {
         return (IFormViewLayoutModel)signaturesToModels[theSignature];
      }
      internal void AddLayout(FormViewIndexerValueCollection theIndexers, FormViewLayoutModel theLayout)
      {
         models.Add(new IndexerCollectionLayoutPair(theIndexers, theLayout));
         idsToModels[theLayout.Id] = theLayout;
         // A layout already stored under the same signature is replaced in this table, but its
         // pair stays in models.
         signaturesToModels[theIndexers.GetSignature()] = theLayout;
      }
      public FormViewIndexerValueCollection GetFormViewIndexerValueCollection(FormViewLayoutModel theLayout)
      {
            for (int index = 0, len = models.Count; index < len; index++)
            {
                IndexerCollectionLayoutPair model = (IndexerCollectionLayoutPair)models[index];
                // Relies on the layout's Equals and returns the indexers of the first match, or
                // null when no pair holds the layout.
                if (model.Layout.Equals(theLayout))
                {
                    return model.Indexers;
                }
            }

            return null;
      }      
      /// <summary>
      /// Compares only the indexer collections derived from each side, ignoring values, and removes
      /// the first match. Returning right after RemoveAt keeps the cached len from running past the
      /// shortened list.
      /// </summary>
      internal void DeleteLayout(FormViewIndexerValueCollection theIndexers)
      {
         for (int index = 0, len = models.Count; index < len; index++)
         {
            IndexerCollectionLayoutPair model = (IndexerCollectionLayoutPair)models[index];
            if (model.Indexers.GetFormViewIndexers().Equals(theIndexers.GetFormViewIndexers()))
            {
               idsToModels.Remove(model.Layout.Id);
               signaturesToModels.Remove(model.Indexers.GetSignature());
               models.RemoveAt(index);
               return;
            }
         }
      }

      /// <summary>
      /// Removes the first pair whose layout id matches. An unknown id leaves the list and both
      /// tables unchanged.
      /// </summary>
      internal void DeleteLayout(Guid theId)
      {
         for (int index = 0, len = models.Count; index < len; index++)
         {
            IndexerCollectionLayoutPair model = (IndexerCollectionLayoutPair)models[index];
            if (model.Layout.Id == theId)
            {
               idsToModels.Remove(model.Layout.Id);
               signaturesToModels.Remove(model.Indexers.GetSignature());
               models.RemoveAt(index);
               return;
            }
         }
      }

      public ArrayList Models
      {
         get { return models; }
         set { models = value; }
      }
   }
}
