/*
 * Parses the submitted form XML, registers the namespace prefixes declared on its root element,
 * and searches the whole document for a my:mytoken element. The form passes only when that
 * element's trimmed text equals a fixed literal. Otherwise it returns a ValidatorError result with
 * one field path and a message.
 */
using System.Xml;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Models;

namespace ClassLibrary1
{
    public class ValidateFormTest : IFormValidator
    {
        #region IFormValidator

        public FormValidatorResult ValidateForm(string theXml)
        {
            var queryXmlDoc = new XmlDocument();
            // With a null resolver, DTDs and external entities are not fetched while loading.
            queryXmlDoc.XmlResolver = null;
            queryXmlDoc.LoadXml(theXml);
            var validateToken = false;
            // Only declarations on the root element are registered, so the my prefix must be
            // declared there for the query below.
            var xmlNsMgr = LoadXmlNamespace(queryXmlDoc);

            // check for our simple token
            var myXmlNode = queryXmlDoc.SelectSingleNode("//my:mytoken", xmlNsMgr);
            if (myXmlNode != null)
            {
                // Surrounding whitespace is ignored, but the comparison is case-sensitive.
                var valueToken = myXmlNode.InnerText.Trim();
                if (valueToken == "$abcd1234")
                    validateToken = true;
            }

            if (!validateToken)
            {
                var result = new FormValidatorResult();
                result.ErrorFieldXPaths = new[] { "/Details/Surname/my:field3" };
                result.Message = "Something terrible happened.";
                result.Status = FormValidatorStatus.ValidatorError;
                return result;
            }
            else
                return new FormValidatorResult { Status = FormValidatorStatus.Success };
        }

        #endregion

        #region Helpers

        XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
        {
            XmlNamespaceManager xnsMgr = null;
            if (xmlDoc?.DocumentElement != null)
            {
                xnsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
                foreach (XmlAttribute item in xmlDoc.DocumentElement.Attributes)
                {
                    if (item != null)
                    {
                        if (item.Name.IndexOf("xmlns:", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Drops the six-character "xmlns:" part, so "xmlns:my" gives the
                            // prefix "my"; a plain default xmlns is not registered.
                            var prefix = item.Name.Substring(6);
                            xnsMgr.AddNamespace(prefix, item.Value);
                        }
                    }
                }
            }
            return xnsMgr;
        }
        #endregion
    }
}
