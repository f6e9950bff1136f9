using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Collections.Generic;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.Workflow
{
    public interface ISVNameGenService
    {
        /// <summary>
        /// Assigns the database context.
        /// </summary>
        void setfinxContext(FinxContext finxContext);

        /// <summary>
        /// This function generates the unique name from the name template
        /// and name seeds
        /// </summary>
        /// <param name="templateName">name of the template whose name is to be generate</param>
        /// <param name="SolutionID">Solution Id</param>
        /// <param name="TypeID">Id of the type of the template(can be found form the [dbo].[ENTIM_NameType])</param>
        /// <returns>Unique Name</returns>
        string MakeNameFromTemplate(string templateName, Guid? SolutionID, int TypeID);

        /// <summary>
        /// Makes name using the template string and seed value.
        /// </summary>
        /// <param name="templateName"> a template that has one or more tokens that are bracketed in {}.For example: "xyz{ABC}". The token will be replaced by the contents of the collection and also a seedvalue will be substituted in place of the character string {0} if specified in the template string</param>
        /// <param name="seedValue"> seedvalue variant</param>
        /// <param name="SolutionID"> A GUid</param>
        /// <param name="TypeID">A Int</param>
        /// <returns>Sub- STring</returns>
        string MakeNameFromTemplate(string templateName, string seedValue, Guid? SolutionID, int TypeID);

        /// <summary>
        /// This function returns the collection of the name templates
        /// </summary>
        /// <param name="TypeId">Type Id of the Template (It can be found from the Table: [ENTIM_NameType])</param>
        /// <returns>An array list of the Name Template Object</returns>
        ServiceResponse<List<SVNameGenModel>> GetNameTemplates(int TypeId);        
               
        /// <summary>
        /// This function Updates and existing name template.
        /// </summary>
        /// <param name="name">The name of the template</param>
        /// <param name="template">The format/Pattern of the template</param>
        /// <param name="SeedValue">The seed value of the template (if any)</param>
        /// <param name="TStamp">THe Timestamp Object</param>
        /// <param name="typeid">The Type Of the Template (It can be found from the Table: [ENTIM_NameType])</param>
        /// <param name="SolutionId">The Solution Id (Optional)</param>
        /// <param name="TeamSpaceId">The Teamspace Id (Optional)</param>
        /// <returns>A Sub- string</returns>
        ServiceResponse<int> updateNameTemplate(string name,
            string template, string SeedValue, SqlBinary TStamp, int typeid, Guid? SolutionId, Guid? TeamSpaceId);

        /// <summary>
        /// Adds a new name template built from the model.
        /// </summary>
        ServiceResponse<string> saveNameTemplate(SVNameGenModel model);
        /// <summary>
        /// Overwrites the template that has the given id with the model's fields.
        /// </summary>
        ServiceResponse<string> updateTemplateObject(int id, SVNameGenModel model);
        /// <summary>
        /// Removes the template with the given id.
        /// </summary>
        ServiceResponse<string> DeleteNameTemplate(int Id);
    }
}
