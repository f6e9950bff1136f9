/*
 * Reads a view's XSL file once, then runs the structure pass over that text twice, once per XML
 * document kind constant, with both passes sharing the same manifest and hashtables.
 */
using System.Collections;
using System.Xml;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Services;
using MelriTro.WF.Common;

namespace MelriTro.WF.Services
{
    internal partial class FormPackageing : IFormPackageing
    {
        private void ProcessXslStructure(FormView theView, XmlDocument theManifest, Hashtable theViewToDependentFields, Hashtable theManifestFields)
        {
            // The file is read once so that both passes work on identical text.
            string pXslRawContent = Utils.ReadFile(theView.Filename);
            // The MSXML3 pass runs before the MSXML6 pass on the same shared manifest and tables.
            ProcessXslStructure(Constants.eXMLDOCUMENT_MSXML3, pXslRawContent, theView, theManifest, theViewToDependentFields, theManifestFields);
            ProcessXslStructure(Constants.eXMLDOCUMENT_MSXML6, pXslRawContent, theView, theManifest, theViewToDependentFields, theManifestFields);
        }
    }
}
