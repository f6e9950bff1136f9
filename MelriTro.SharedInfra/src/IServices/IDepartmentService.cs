/*
 * Declares department operations: a Head check by department name that returns bool, create,
 * update, bulk delete, and a queryable listing.
 */
#region
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IDepartmentService
    {
        Task<ServiceResponse<bool>> Head(string DepartmentName);

        /// <summary>
        /// flag is optional and true by default.
        /// </summary>
        Task<ServiceResponse<Department_Model>> CreateDepartment(CreateDepartmentModel group, bool flag = true);

        Task<ServiceResponse<bool>> UpdateDepartment(CreateDepartmentModel departmentname, Guid departmentId);

        /// <summary>
        /// Several departments are removed in one call through a Guid array.
        /// </summary>
        Task<ServiceResponse<bool>> DeleteMultipleDepartments(Guid[] deptids);


        ServiceResponse<IQueryable<Department_Model>> GetDepartments();

    }
}
