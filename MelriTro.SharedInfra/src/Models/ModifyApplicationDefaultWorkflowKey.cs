/*
 * Request to change one application default key, identified by id, with its scope, category,
 * optional teamspace and solution, value and key action.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class ModifyApplicationDefaultWorkflowKey
    {
       public Guid ApplicationDefaultsId { get; set; }
       public EnumScope Scope { get; set; }
       public EnumKeyCategory Category { get; set; }
       public Guid? TeamspaceId { get; set; }
       public Guid? SolutionId { get; set; }
       /// <summary>
       /// Names over 50 characters fail validation, while null passes.
       /// </summary>
       [StringLength(50)]
       public string KeyName { get; set; }
       public string KeyValue { get; set; }
       public TimeSpan RowVersion { get; set; }
       public EnumKeyAction KeyAction { get; set; }
    }
}
