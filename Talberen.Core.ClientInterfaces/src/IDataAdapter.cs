/*
 * Contract for an adapter set up from a DataAdapterConfig. GetData fills a caller's XDocument
 * passed by ref, SetData writes one and returns an XDocument, and Validate reports problems as a
 * list of strings.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Talberen.Core.ClientData;

namespace Talberen.Core.ClientInterfaces
{
    public interface IDataAdapter
    {
        XDocument LogDetails { get; set; }
        bool StopSapisRunIfErrored { get; }
        bool Stop { get; set; }
        void CloseAdapter();
        bool GetData(ref XDocument pobjSourceAdapData);
        void SetAdapterSetupData(DataAdapterConfig pobjSetupData);
        XDocument SetData(XDocument pobjDestinationAdpData);
        List<string> Validate(XDocument objDataDoc);
        void WriteLogHeader(XDocument pobjLogDetails);
        void ClearAdapter(XDocument objDataDoc);
    }
}
