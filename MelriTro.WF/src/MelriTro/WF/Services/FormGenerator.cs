/*
 * Marks a history control's node in a form's XML with an id attribute built from the control's
 * xd:binding value; a control with no binding stops processing with an exception.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Services;

namespace MelriTro.WF.Services
{
	class NameMDSAttributePair
	{
		public string Name;
		public string MdsAttribute;
	}

	internal class CustomControlObjectReplacementModifierHistoryImpl : CustomControlObjectReplacementModifier
	{
		public void Modify(XmlNode theNode, Hashtable theItem)
		{			
			string theBinding = (string)theItem["xd:binding"];
			if (string.IsNullOrEmpty(theBinding))
			{
				throw new Exception("You have a History Control without a binding.  All custom controls must be bound to unique fields.");
			}
			
			
			// For a binding B the id is "history_" plus MakeIdentifier(B) plus "_span", so ids
			// stay unique only while bindings give distinct identifiers.
			string id = "history_" + MelriTro.SharedInfra.Services.Utils.MakeIdentifier(theBinding) + "_span";
			XmlAttribute idAttr = theNode.OwnerDocument.CreateAttribute("id");
			idAttr.Value = id;
			theNode.Attributes.Append(idAttr);			
		}
	}
}
