/*
 * Declares a generic service contract taking T items in and handing K results out.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    /// <summary>
    /// Variance lets IService&lt;Base, Derived&gt; serve where IService&lt;Derived, Base&gt; is
    /// expected.
    /// </summary>
    public interface IService<in T, out K>
    {
        IEnumerable<K> Get(string  storrefid);
        Task Post(T obj);
        void Delete(T obj);
        void DeleteById(string obj);
        K  GetbyId(string[] id);
        K GetbyName(Dictionary<string, string> fileDetails);
        Task Put(string[] id, T obj);
    }
}
