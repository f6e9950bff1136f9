/*
 * Declares one synchronous step that processes a form XmlDocument with a temporary directory path
 * and a SolutionModel, producing SolutionViewsInfo.
 */
#region
using System.Xml;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IFormPackageing
    {
        SolutionViewsInfo ProcessForm(XmlDocument theXmlDocument, string tmpDir, SolutionModel solutionModel);
    }
}
