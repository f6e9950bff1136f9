/*
 * Declares create, edit, existence check, bulk delete and listing for job titles.
 */
using MelriTro.SharedInfra.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelriTro.SharedInfra.IServices
{
    public interface ITitleService
    {
        Task<ServiceResponse<bool>> Head(string titleName);

        /// <summary>
        /// flag defaults to true, so a caller that omits it passes true.
        /// </summary>
        Task<ServiceResponse<Title_Model>> CreateTitle(TitlePost group, bool flag = true);

        Task<ServiceResponse<bool>> EditTitle(TitlePost titlename, Guid titleid);

        Task<ServiceResponse<bool>> DeleteMultipleTitles(Guid[] titleids);

        ServiceResponse<IQueryable<Title_Model>> GetJobTitles();
    }
}
