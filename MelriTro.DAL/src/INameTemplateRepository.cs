using System;
using System.Collections.Generic;

using MelriTro.DAL.Entities;


namespace MelriTro.DAL
{
    /// <summary>
    /// Repository for number and name generation templates.
    /// </summary>
    public interface INameTemplateRepository : IRepository<SVNameGen>
    {
        /// <summary>
        /// Desription: Method to get any number templates.
        /// </summary>
        /// <param name="SolutionId">Optional Parameter.</param>
        /// <param name="teamspaceId">Optional Parameter.</param>
        /// <param name="typeId">Required for any number template type</param>
        /// <returns>List<SVNameGen></returns>
        List<SVNameGen> GetNameTemplates(Guid? SolutionId, Guid? teamspaceId, int typeId);

        string saveNameTemplate(SVNameGen model);

        /// <summary>
        /// TStamp is a row version, so the update only takes effect when it still matches; the int
        /// returned is the number of rows changed.
        /// </summary>
        int updateNameTemplate(String templateName, String template, String lastValue, System.Data.SqlTypes.SqlBinary TStamp, int TypeId, Guid? TenantId, Guid? SolutionId, Guid? TeamSpaceId);


        /// <summary>
        /// Returns a status string, not the entity.
        /// </summary>
        string updateTemplateObject(int id, SVNameGen model);
        string DeleteNameTemplate(int id);
        /// <summary>
        /// Ids are nullable so one lookup serves tenant, teamspace and solution scope.
        /// </summary>
        List<string> GetNameTemplate(string name, Guid? solutionid, Guid? TeamspaceID, Guid? TenantId, int TypeID);
    }
}
