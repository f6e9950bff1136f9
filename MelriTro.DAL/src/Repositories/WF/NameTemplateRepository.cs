/*
 * Stores and reads name templates. Each template is keyed by name, type, teamspace, solution and
 * tenant, and holds a template string, a seed value and a timestamp. Lookups choose their filter
 * from which of the optional ids are given. Writes load the matching row, change its template
 * fields and save at once through the shared context. Each write method catches exceptions from
 * saving and reports the outcome as a message string or a 1/0 flag instead of throwing, so callers
 * must inspect the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities.WF;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Projections;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories.WF
{
    /// <summary>
    /// To work with name templates.
    /// </summary>
    public class NameTemplateRepository : Repository<SVNameGen>, INameTemplateRepository
    {
        public NameTemplateRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }

        /// <summary>
        /// Used for Getting the name templates based on solution,teamspace and type id.
        /// </summary>
        public List<SVNameGen> GetNameTemplates(Guid? SolutionId, Guid? teamspaceId, int typeId)
        {
            List<SVNameGen> data = new List<SVNameGen>();

            // Only two combinations load rows. Type 3 with no teamspace returns every row of that
            // type, and type 2 with a teamspace returns that teamspace's rows of type 2. Any other
            // combination, for example type 2 with a null teamspace, returns the empty list
            // created above.
            if (teamspaceId == null && typeId == 3)
            {
                data = context.SVNameGen.Where(m => m.Type == typeId).ToList();
            }
            else if (teamspaceId != null && typeId == 2)
            {
                data = context.SVNameGen.Where(m => m.Type == typeId && m.TeamSpaceId == teamspaceId.Value).ToList();
            }

            return data;
        }

        public string saveNameTemplate(SVNameGen model)
        {
            string status = string.Empty;

            try
            {
                var result = new SVNameGen();
                result = context.SVNameGen.Where(m => m.Name == model.Name && m.Type == model.Type && m.TeamSpaceId == model.TeamSpaceId && m.SolutionId == model.SolutionId && m.TenantID == model.TenantID).FirstOrDefault();
                // A row with the same name, type, teamspace, solution and tenant is updated in
                // place, and only its seed value and template are copied. Otherwise the model
                // itself is inserted. Either way the change is saved before the method returns.
                if (result == null)
                {
                    context.SVNameGen.Add(model);
                    context.SaveChanges();
                }
                else
                {
                    result.SeedValue = model.SeedValue;
                    result.Template = model.Template;
                    context.Entry(result).State = EntityState.Modified;
                    context.SaveChanges();
                }
                // Reached only after SaveChanges returns. Any exception skips this line, and the
                // exception's message becomes the return value.
                status = "Success";
            }
            catch (Exception msg)
            {
                status = msg.Message.ToString();
            }

            return status;
        }
        /// <summary>
        /// Updates the name template with the given id.
        /// </summary>
        public string updateTemplateObject(int id, SVNameGen model)
        {

            string status = string.Empty;
            try
            {
                var result = new SVNameGen();
                result = context.SVNameGen.Where(m => m.ID == id).FirstOrDefault();
                // An unknown id saves nothing and returns the empty string, which is the same
                // value a successful update returns.
                if (result != null)
                {
                    result.SeedValue = model.SeedValue;
                    result.Template = model.Template;
                    context.Entry(result).State = EntityState.Modified;
                    context.SaveChanges();
                }
            }
            catch (Exception msg)
            {
                status = msg.Message.ToString();
            }
            return status;
        }

        /// <summary>
        /// Used for updating the name template based on teamspace , solution and type id.
        /// </summary>
        public int updateNameTemplate(string name, string template, string SeedValue, System.Data.SqlTypes.SqlBinary TStamp, int TypeId, Guid? TenantId, Guid? SolutionId, Guid? TeamSpaceId)
        {
            int val = 0;
            string message = string.Empty;
            {
                SVNameGen data = new SVNameGen();

                // SingleOrDefault throws if more than one row shares this key. This query sits
                // outside the try below, so such an exception reaches the caller.
                data = (from m in context.SVNameGen where m.Name == name && m.Type == TypeId && m.SolutionId == SolutionId && m.TeamSpaceId == TeamSpaceId && m.TenantID == TenantId select m).SingleOrDefault();

                if (data != null)
                {
                    data.SeedValue = SeedValue;
                    data.Template = template;
                    // Unlike the other update methods, this one also replaces the stored
                    // timestamp.
                    data.TStamp = TStamp;
                    try
                    {
                        context.Entry(data).State = EntityState.Modified;
                        context.SaveChanges();
                        // 1 means saved. A missing row and a failed save both leave the result at
                        // 0.
                        val = 1;
                    }
                    catch (Exception msg)
                    {
                        message = msg.Message.ToString();
                    }
                }
                else
                    val = 0;
            }
            return val;
        }

        /// <summary>
        /// /// <param name="Id":From name gen table></param>
        /// <returns></returns>
        public string DeleteNameTemplate(int Id)
        {
            string result = "";
            try
            {
                SVNameGen data = new SVNameGen();
                // Find checks the entities the context already tracks before it queries the
                // database. A missing id produces the not-found message rather than an exception.
                data = context.SVNameGen.Find(Id);
                if (data != null)
                {
                    context.SVNameGen.Remove(data);
                    context.SaveChanges();
                    result = "Success";
                }
                else
                {
                    result = "Name Template with id " + Id + " was not found.";
                }

            }
            catch (Exception msg)
            {
                result = msg.Message.ToString();
            }
            return result;
        }
        /// <summary>
        /// /// <param name="Name": Name of name template></param>
        /// <param name="SolutionID":Solution ID of name template></param>
        /// <param name="TeamspaceID":TeamSpace Id of name template></param>
        /// <returns>List</returns>
        public List<string> GetNameTemplate(string Name, Guid? SolutionID, Guid? TeamspaceID, Guid? TenantId, int TypeID)
        {
            SVNameGen data = new SVNameGen();
            List<string> lstNameTemplate = new List<string>();
            try
            {
                // The filter depends on which ids are given. With neither, it matches name, type
                // and tenant. With both, it also requires the solution and the teamspace. With a
                // teamspace alone, it also requires the teamspace.
                if (SolutionID == null && TeamspaceID == null)
                {
                    data = context.SVNameGen.Where(m => m.Name == Name && m.Type == TypeID && m.TenantID == TenantId).FirstOrDefault();
                }
                else if (SolutionID != null && TeamspaceID != null)
                {
                    data = context.SVNameGen.Where(m => m.Name == Name && m.SolutionId == SolutionID.Value && m.TeamSpaceId == TeamspaceID.Value && m.Type == TypeID && m.TenantID == TenantId).FirstOrDefault();
                }
                else if (SolutionID == null && TeamspaceID != null)
                {
                    data = context.SVNameGen.Where(m => m.Name == Name && m.TeamSpaceId == TeamspaceID.Value && m.TenantID == TenantId && m.Type == TypeID).FirstOrDefault();
                }
                // The result is positional: the template, the seed value, the id as text and the
                // timestamp's string form, in that order. When the query finds nothing, the list
                // stays empty.
                if (data != null)
                {
                    lstNameTemplate.Add(data.Template);
                    lstNameTemplate.Add(data.SeedValue);
                    lstNameTemplate.Add(data.ID.ToString());
                    lstNameTemplate.Add(data.TStamp.ToString());
                }
                return lstNameTemplate;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
