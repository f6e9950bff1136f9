/*
 * Describes a content type by id and name, with its workflow associations as a list of strings.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralContentType
    {
        string Id
        { get; set; }

        string Name
        {
            get;
            set;
        }

        IList<string> WorkflowAssociations
        {
            get;
            set;
        }
    }
}
