using MelriTro.SharedInfra.Models;
using System.Threading.Tasks;
using System.Xml;

namespace MelriTro.SharedInfra.IServices {
    /// <summary>
    /// Publishes web services built from a solution document.
    /// </summary>
    public interface IPublishWebService
    {
        /// <summary>
        /// Creates web-service package and trigger publish request to WebService helper
        /// </summary>
        /// <param name="solutionDoc">solutiondoc document</param>
        /// <param name="isRepublishRequired">republish request flag</param>
        Task<ServiceResponse<object>> publishScriptsWebServices(XmlDocument solutionDoc, bool isRepublishRequired);
    }
}
