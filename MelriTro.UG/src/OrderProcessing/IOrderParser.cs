/*
 * Turns order XML and an XSD schema path into an OrderProcessingContext asynchronously.
 */
using System.Threading.Tasks;

namespace MelriTro.UG.OrderProcessing
{
    public interface IOrderParser
    {
        Task<OrderProcessingContext> ParseOrderXml(string orderXml, string xsdSchemaPath);
    }
}
