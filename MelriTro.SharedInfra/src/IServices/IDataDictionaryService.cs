/*
 * Declares listing, reading by name, and sync submission of data dictionary files, each taking a
 * FinxContext.
 */
#region
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public  interface IDataDictionaryService
    {
       /// <summary>
       /// The OData options come in as dynamic and the results are dynamic lists, so no
       /// compile-time shape is enforced.
       /// </summary>
       Task<ServiceResponse<List<dynamic>>> GetDataDictionaryFiles(FinxContext finxContext, dynamic odataQueryOptions);
       ServiceResponse<dynamic> GetDataDictionaryByName(FinxContext finxContext, string Filename);
       /// <summary>
       /// The sync payload is a Newtonsoft JObject.
       /// </summary>
       Task<ServiceResponse<bool>> SubmitSync(FinxContext finxContext, JObject JsonObj);
    }
}
