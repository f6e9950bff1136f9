/*
 * Turns a list of reference data models into a list of DataConnectionResult values.
 */
using System.Collections.Generic;
using System.Xml;
using MelriTro.WF.Models;

namespace MelriTro.WF.Interfaces
{
	public interface IDataConnectionReferenceDataService
	{
		List<DataConnectionResult> GetReferenceDataMarkup(List<WFReferenceDataModel> refDataModels, XmlNamespaceManager currentNamespaceManager);
	}
}
