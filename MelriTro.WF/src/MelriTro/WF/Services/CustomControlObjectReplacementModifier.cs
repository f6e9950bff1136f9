/*
 * Internal step that modifies an XmlNode using a Hashtable item.
 */
using System.Collections;
using System.Xml;

namespace MelriTro.WF.Services
{
	internal interface CustomControlObjectReplacementModifier
	{
		void Modify(XmlNode theNode, Hashtable theItem);
	}
}
