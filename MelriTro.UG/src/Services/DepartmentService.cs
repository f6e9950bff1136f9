/*
 * Manages the departments of the tenant held in the shared context: creating, checking, renaming,
 * bulk deleting and listing them through the department repository. Each query filters on the
 * context's tenant id, so these methods only see and change that tenant's departments. When
 * auditing is on, each change writes an audit entry whose values are JSON built by the two private
 * helpers. Old values are captured before a change and new ones after the save.
 */
using AutoMapper;
using System.Data.Entity;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public class DepartmentService : IDepartmentService
    {
        private readonly ILogger<DepartmentService> Logger;
        private readonly IDepartmentRepository departmentDal = null;
        private readonly FinxContext finxContext = null;
        private readonly IAuditLog AuditLogger = null;

        public DepartmentService(IDepartmentRepository departmentDal, FinxContext finxContext, ILogger<DepartmentService> Logger, IAuditLog auditLogger)
        {
            this.departmentDal = departmentDal;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.AuditLogger = auditLogger;
        }
        /// <summary>
        /// Rejects a name that, once trimmed, matches an existing department in the tenant,
        /// returning an Error response with Department_Name_Duplicate. Otherwise a new row gets a
        /// fresh id, the trimmed name and the context tenant. With flag false the row is only
        /// added, not saved or audited, so the caller must save. The response is still Created,
        /// with the new id in Identifier.
        /// </summary>
        public async Task<ServiceResponse<Department_Model>> CreateDepartment(CreateDepartmentModel department, bool flag = true)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<Department_Model>();


            // The comparison uses the trimmed name, so " Sales " is rejected if "Sales" exists;
            // SingleOrDefaultAsync expects at most one match.
            var isExitsDepartmentName = await departmentDal.Get(c=> c.TenantId == finxContext.TenantId && c.Name == department.Name.Trim())
                                                            .SingleOrDefaultAsync();

           

            if (isExitsDepartmentName != null)
            {
                Logger.LogDebug("Department name {0} already exists", department.Name);
                serviceResponse.ResponseStatus = MelriTro.SharedInfra.ResponseStatus.Error;
                serviceResponse.AddError("Department_Name_Duplicate", string.Format("Department Name {0} already exists", department.Name));
                return serviceResponse;

            }

            var dept_Dal = UGMap.mapper.Map<CreateDepartmentModel, DAL.Department>(department);
            dept_Dal.Name = department.Name.Trim();
            dept_Dal.DepartmentId = Guid.NewGuid();
            dept_Dal.TenantId = finxContext.TenantId.Value;
            
            // Add's return value replaces the local, and that instance is what gets audited and
            // mapped.
            dept_Dal = departmentDal.Add(dept_Dal);
            if (flag)
            {
                await departmentDal.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    var newValues = GetAuditDepartmentValues(dept_Dal);
                    // Create entries pass empty old values along with the new name JSON.
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Department, Guid.Empty, string.Empty, newValues, string.Empty, EnumActivity.Create);

                }
            }

            var department_Model = UGMap.mapper.Map<DAL.Department, Department_Model>(dept_Dal);

            serviceResponse.ResponseStatus = MelriTro.SharedInfra.ResponseStatus.Created;
            serviceResponse.Result = department_Model;
            serviceResponse.Identifier = dept_Dal.DepartmentId.ToString();

            Logger.LogDebug("Department has been created, Newly created Department Name:{0} ", serviceResponse.Result.Name);
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Answers whether a department with exactly this name exists in the tenant, with no
        /// trimming. Found gives true and Success; otherwise the result is false, NoContent and a
        /// Department_NotFound error.
        /// </summary>
        public async Task<ServiceResponse<bool>> Head(string departmentname)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            var department = await departmentDal.Get(x => x.TenantId == finxContext.TenantId && x.Name == departmentname).SingleOrDefaultAsync();

            if (department != null)
            {
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }

            else
            {
                Logger.LogDebug("Department {0} doesNot exists! ", departmentname);
                serviceResponse.ResponseStatus = ResponseStatus.NoContent;
                serviceResponse.AddError("Department_NotFound", string.Format("Department {0} doesNot exists!", departmentname));
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Renames a department, storing the name as given without trimming. The query returns the
        /// target row and any row already holding the new name, so two rows mean another department
        /// owns the name. If the target already has that name, only one row comes back and the
        /// update proceeds.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateDepartment(CreateDepartmentModel department, Guid departmentId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            var deptlist = await departmentDal.Get(x => x.TenantId == finxContext.TenantId && (x.DepartmentId == departmentId || x.Name == department.Name )).ToListAsync();

            // Example: renaming A to "HR" while B is "HR" returns rows A and B, a count of 2, so
            // nothing changes.
            if (deptlist.Count() > 1)
            {
                Logger.LogInformation("Department with same name {0} already exists,", department.Name);
                serviceResponse.ResponseStatus = MelriTro.SharedInfra.ResponseStatus.Error;
                serviceResponse.AddError("Department with same name already exists. Please provide some other Department Name.", string.Format("Department with same name already exists. Please provide some other Department Name."));
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            // If only one row came back, it may be a different department that has the name rather
            // than departmentId. In that case no row matches and not found is reported.
            var dept = deptlist.FirstOrDefault(x => x.DepartmentId == departmentId);

            
            string oldValues = string.Empty;
            // Old values are read before the name is changed, so the audit entry shows both before
            // and after.
            if (AuditLogger.IsAuditEnabled() && dept != null)
            {

                oldValues = GetAuditDepartmentValues(dept);
                    
            }

            if (dept != null)
            {
                dept.Name = department.Name;
                await departmentDal.SaveChangesAsync();

                if (AuditLogger.IsAuditEnabled())
                {
                    var newValues = GetAuditDepartmentValues(dept);
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Department, Guid.Empty, oldValues, newValues, string.Empty, EnumActivity.Update);
                }

                serviceResponse.ResponseStatus = MelriTro.SharedInfra.ResponseStatus.Success;
                Logger.LogDebug("UpdateDepartment Method Completed,The department is edited successfully");
                serviceResponse.Result = true;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }

            // The error text shows the requested new name, not the id.
            Logger.LogDebug("Department with Id {0} doesn't exists", departmentId);
            serviceResponse.ResponseStatus = ResponseStatus.NoContent;
            serviceResponse.AddError("Department_NotFound", string.Format("Department {0} doesNot exists!", department.Name));
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// Deletes all listed departments or none. If any id is missing from the tenant, nothing is
        /// deleted and PartialContent with Department_NotFound is returned. Repeated ids also fail
        /// the check: [A, A] finds one row against a count of two.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteMultipleDepartments(Guid[] deptids)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();
            var dept_Dal = await departmentDal.Get(x => x.TenantId == finxContext.TenantId && deptids.Contains(x.DepartmentId)).ToListAsync();
            if (dept_Dal != null && dept_Dal.Count.Equals(deptids.Count()))
            {
                string oldValues = string.Empty;

                if (AuditLogger.IsAuditEnabled())
                {
                    // Names are captured before the rows are removed, so one audit entry can list
                    // all the deleted names.
                    oldValues = GetAuditDepartmentValuesForDelete(dept_Dal);
                        
                }
                departmentDal.DeleteRange(dept_Dal);
                await departmentDal.SaveChangesAsync();

                if (AuditLogger.IsAuditEnabled())
                {
                    // A single Delete entry covers the whole batch, with new values left empty.
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Department, Guid.Empty, oldValues, string.Empty, string.Empty, EnumActivity.Delete);
                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                Logger.LogDebug("The selected departments have been  deleted successfully");
            }
            
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.PartialContent;
                serviceResponse.AddError("Department_NotFound", "One or More Department Doesnot exists");
                Logger.LogDebug("Either Department not found or departments to delete did not match departments in Database");
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// The result is a deferred query projected to Department_Model. It runs only when the
        /// caller enumerates it, and Success is set before any row is read.
        /// </summary>
        public ServiceResponse<IQueryable<Department_Model>> GetDepartments()
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<Department_Model>>();
            serviceResponse.Result = departmentDal.Get(x => x.TenantId == finxContext.TenantId).
                Select(x => new Department_Model
                {
                    DepartmentId = x.DepartmentId,
                    Name = x.Name,
                    TenantId = x.TenantId
                }).AsQueryable();

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("GetDepartments Method Completed, departments fetched successfully.");
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Produces a JSON array with one name-only object per department, in list order, e.g.
        /// [{"Name":"Sales"},{"Name":"HR"}].
        /// </summary>
        private string GetAuditDepartmentValuesForDelete(List<DAL.Department> dept_Dal)
        {

            var tempdept = dept_Dal.Select(department => new
            {
                department.Name
            });


            var json = JsonConvert.SerializeObject(tempdept);

            return json;
        }

        /// <summary>
        /// Produces one JSON object holding only the department name, e.g. {"Name":"Sales"}, used
        /// for both create and update audit entries.
        /// </summary>
        private string GetAuditDepartmentValues(DAL.Department dept_Dal)
        {
            var tempdept = new
            {
                dept_Dal.Name
            };

            var json = JsonConvert.SerializeObject(tempdept);

            return json;
        }


    }
}
