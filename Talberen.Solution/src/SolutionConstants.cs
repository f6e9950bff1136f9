/*
 * Shared names and identifiers for a solution: file extensions, subdirectory names, a form-factor
 * enum and fixed Guids. Three FormViewIndexer instances are built from those Guids and from
 * resource text. FormViewIndexerValue compares against the locale instance to decide whether a
 * value gets locale display text.
 */
namespace Talberen.Solution
{
   using MelriTro.Solution;
   using MelriTro.Solution.Properties;

   using System;

   public class SolutionConstants
   {
      public const string DEFAULT_VIEW_XSL = "view1.xsl";

      public const string SOLUTION_EXTENSION = ".wssln";

      public const string INFOPATH_EXTENSION = ".xsn";

      public const string INFOPATHVIEW_EXTENSION = ".xsl";

      public const string FORM_DIRECTORY = "form";

      public const string WORKFLOW_DIRECTORY = "workflow";

      /// <summary>
      /// SolutionFactory joins transaction, query and wsdl to the expanded solution directory when
      /// loading.
      /// </summary>
      public const string TRANSACTION_DIRECTORY = "transaction";

      public const string QUERY_DIRECTORY = "query";

      public const string WSDL_Directory = "wsdl";

      public enum FormFactor
      {
         Small,
         Medium,
         Large
      }

      /// <summary>
      /// The indexers below copy these Guid values when the class is initialized, so reassigning a
      /// Guid later does not change them.
      /// </summary>
      public static Guid FORM_VIEW_INDEXER_LOCALE_GUID = new Guid("b400006c-d132-4d07-96f1-8edb9bba5b1a");
      public static Guid FORM_VIEW_INDEXER_FORM_FACTOR_GUID = new Guid("ef305279-8f6c-4fe7-a448-181c8fad45ba");
      public static Guid FORM_VIEW_INDEXER_SHAREPOINT_GROUP_GUID = new Guid("daa7892b-e232-4c7e-a876-5137beded6ba");

      public static Guid DEFAULT_DEPLOYMENT_PROFILE_GUID = new Guid("2311e4fe-e291-4d51-9353-59ccf87ed350");

      /// <summary>
      /// Display names and descriptions are read from resources once, at type initialization.
      /// </summary>
      public static FormViewIndexer FORM_VIEW_INDEXER_LOCALE = new FormViewIndexer(FORM_VIEW_INDEXER_LOCALE_GUID, Resources.FormViewIndexerLocaleName, Resources.FormViewIndexerLocaleDescription);
      public static FormViewIndexer FORM_VIEW_INDEXER_FORM_FACTOR = new FormViewIndexer(FORM_VIEW_INDEXER_FORM_FACTOR_GUID, Resources.FormViewIndexerFormFactorName, Resources.FormViewIndexerFormFactorDescription);
      public static FormViewIndexer FORM_VIEW_INDEXER_SHAREPOINT_GROUP = new FormViewIndexer(FORM_VIEW_INDEXER_SHAREPOINT_GROUP_GUID, Resources.FormViewIndexerSharePointGroupName, Resources.FormViewIndexerSharePointGroupDescription);

      public static string VIEW_HEADER_CONTROL_CLSID = "clsid:b2f90dda-f8b7-4cb1-8b37-84bcc121b79b";

   }
}
