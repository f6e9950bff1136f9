/*
 * Describes one document library by id, server-relative URL and name, with its content types, plus
 * workflow type and versioning as strings.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralDocumentLibrary
    {
        IList<ICentralContentType> ContentTypes { get; set; }
        string Id { get; set; }
        string ServerRelativeUrl { get; set; }
        string Name { get; set; }
        string WorkflowType { get; set; }
        string Versioning { get; set; }
    }
}
