using System; 
using Talberen.Core.ClientData;
using Talberen.Core.ServerInfrastructure.Interfaces;

namespace Talberen.Core.ServerInfrastructure.Helpers
{
    /// <summary>
    /// Wrapper class for interacting with client functionality.
    /// </summary>
    public class ClientCompositionHelper
    {
        /// <summary>
        /// Composes a write processor using instances of available write processors.
        /// </summary>
        /// <param name="path">Path for object assembly.</param>
        public static void AssembleComponents(string path = null)
        {
            // The path is kept statically so that every processor handed out later gets the same
            // assembly path.
            assemblypath = path;
            CompositionHelper.AssembleProcessorComponents(path);
        }

        /// <summary>
        /// Gets instance of object from ProcessorComposition.
        /// </summary>
        /// <typeparam name="T"> type of the object to create an instance of</typeparam>
        /// <param name="pType"> type of engine by SAP Release version</param>
        /// <returns> Instance of an object from ProcessorComposition</returns>
        public static T GetObject<T>(string pType)
        {
            // Only requests for IServerProcessor have their job names normalised to the component
            // keys "Transaction" and "Query".
            if (typeof(T).Name.Equals("IServerProcessor", StringComparison.InvariantCultureIgnoreCase))  
            {
                // Upload job names map to the Transaction processor and download job names map to
                // Query, case-insensitively. A null pType throws here.
                if (pType.Equals("TRANSACTION", StringComparison.InvariantCultureIgnoreCase) || pType.Equals("SapUpload", StringComparison.InvariantCultureIgnoreCase))
                {
                    pType = "Transaction";
                }

                if (pType.Equals("QUERY", StringComparison.InvariantCultureIgnoreCase) || pType.Equals("SapDownload", StringComparison.InvariantCultureIgnoreCase))
                {
                    pType = "Query";
                }
            }

            T ret = CompositionHelper.GetObject<T>(pType);

            // The assembly path is assigned only to processors; other types come back as created.
            if (ret is IServerProcessor)
            {
                (ret as IServerProcessor).AssemblyPath = assemblypath;
            }

            return ret;
        }

        static string assemblypath = string.Empty;
    }
}
