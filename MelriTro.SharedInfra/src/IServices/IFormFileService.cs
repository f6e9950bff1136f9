/*
 * Declares saving form files, fetching one by form Guid, type and file name, and building a
 * promoted-fields JSON string.
 */
#region
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IFormFileService
    {
        Task<ServiceResponse<FormFile>> SaveFormFileAsync(FormFile formFile);

        Task<ServiceResponse<FormFile>> GetFormFilebyProcDefIDAsync(Guid formID, string type, string FileName);

        /// <summary>
        /// Returns a bare string built from the solution id and form XML, with no ServiceResponse
        /// wrapper.
        /// </summary>
        Task<string> GetPromotedFieldsJsonString(Guid solutionId, string formXml);
    }
}
