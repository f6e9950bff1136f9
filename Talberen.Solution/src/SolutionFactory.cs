/*
 * Builds solution models in three ways: by expanding a cabinet file into a temp directory, by
 * creating a new model for a version, or by loading solution.xml from an already expanded
 * directory. Loading from a directory deserializes the model, then points the transaction, query
 * and WSDL models at their subdirectories, and only then runs DeserializationSetup.
 */
namespace Talberen.Solution
{
   using System.Collections;
   using System.IO;
   using System.Xml.Serialization;
   
   using MelriTro.Solution;
   using MelriTro.Solution.Properties;

   public class SolutionFactory
   {
      /// <summary>
      /// Creates the temp directory if needed and expands the solution file into it. It then loads
      /// the result as an already expanded directory.
      /// </summary>
      public static ISolutionModel Create(string theTempDirectory, string theSolutionFilePath)
      {
         DirectoryInfo dir = new DirectoryInfo(theTempDirectory);
         if (!dir.Exists)
         {
            dir.Create();
         }

         SolutionUtility.ExpandCab(theTempDirectory, theSolutionFilePath);

         return Create(theTempDirectory);
      }

      public static ISolutionModel Create(SolutionVersion theVersion, string theTempDirectory, Hashtable theReplacements)
      {
         // The new model has Update called on it before it is returned.
         SolutionModel aSolution = new SolutionModel(theVersion, theTempDirectory, theReplacements);
         aSolution.Update();
         return aSolution;
      }

      public static ISolutionModel Create(string theTempDirectory)
      {
         // solution.xml must sit at the top of the directory; if it is missing, File.ReadAllText
         // throws.
         string solutionXml = File.ReadAllText(Path.Combine(theTempDirectory, "solution.xml"));
         SolutionModel aSolution = (SolutionModel)SolutionUtility.Deserialize(typeof(SolutionModel), solutionXml);

         // QueryScriptsDirectory is excluded from XML, so the directories are assigned here after
         // loading, before setup uses them.
         aSolution.SolutionDirectory = theTempDirectory;
         aSolution.TransactionScripts.TransactionScriptsDirectory = Path.Combine(theTempDirectory, SolutionConstants.TRANSACTION_DIRECTORY);
         aSolution.QueryScripts.QueryScriptsDirectory = Path.Combine(theTempDirectory, SolutionConstants.QUERY_DIRECTORY);
         aSolution.GetThirdPartyWebservicesModel().WSDLFilesDirectory = Path.Combine(theTempDirectory, SolutionConstants.WSDL_Directory);
         aSolution.DeserializationSetup();
         return aSolution;
      }
      
      /// <summary>
      /// Deserializes from an XML string with no directory. None of the directory paths that Create
      /// assigns are set here.
      /// </summary>
      public static ISolutionModel FastCreate(string theXml)
      {
         SolutionModel aSolution = (SolutionModel)SolutionUtility.Deserialize(typeof(SolutionModel), theXml);
         aSolution.FastDeserializationSetup();
         return aSolution;
      }      
   }   
}
