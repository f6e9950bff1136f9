/*
 * Declares the app template contract; most reads and the update are keyed by a short language id
 * along with a template id or name.
 */
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
using System.Linq;

namespace MelriTro.SharedInfra.IServices
{
    public interface ITemplateService
    {
        /// <summary>
        /// odataQueryOptions is dynamic, so its members are bound at run time.
        /// </summary>
        Task<ServiceResponse<System.Collections.Generic.List<dynamic>>> GetAllTemplates(dynamic odataQueryOptions, short languageId);
        Task<ServiceResponse<GetAppTemplate>> GetById(System.Guid templateId);
        Task<ServiceResponse<GetAppTemplate>> Update(short languageId, System.Guid templateId, Models.UpdateAppTemplate templateToUpdate);
        Task<ServiceResponse<GetAppTemplate>> GetByName(short languageId, string templateName);
        ServiceResponse<IQueryable<GetAppTemplate>> GetAppTemplate(short languageId);
        Task<ServiceResponse<GetAppTemplate>> AddTemplate(Models.AddAppTemplate addAppTemplate);
        /// <summary>
        /// head takes the language id as an int, while the other members take a short.
        /// </summary>
        Task<ServiceResponse<bool>> head(string name, int languageId);
        Task<ServiceResponse<bool>> DeleteTemplates(System.Guid[] templateId);
    }
}
