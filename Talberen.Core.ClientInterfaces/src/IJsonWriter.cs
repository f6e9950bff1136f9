/*
 * Contract for writing a JSON string together with an XDocument and reading data back as a string
 * through a ref XDocument, configured by DataAdapterConfig.
 */
using System.Xml.Linq;
using Talberen.Core.ClientData;

namespace Talberen.Core.ClientInterfaces
{
    public interface IJsonWriter
    {
        XDocument LogDetails { get; set; }

        void CloseAdapter();

        bool Stop { get; set; }

        bool SetData(string jsonString, XDocument xobjData);

        string GetData(ref XDocument pobjSourceAdapData);

        void SetAdapterSetupData(DataAdapterConfig pobjSetupData);
    }
}
