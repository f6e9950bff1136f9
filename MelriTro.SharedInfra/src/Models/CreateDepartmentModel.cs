/*
 * Department name models. The create and delete requests each need a non-blank name of at most 250
 * characters, and Department_Model adds key and tenant ids to the create shape.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace MelriTro.SharedInfra.Models
{
    public class Department_Model : CreateDepartmentModel
    {
        [Key]
        public Guid DepartmentId { get; set; }
        public Guid TenantId { get; set; }
    }

    public class CreateDepartmentModel
    {
        [Required]
        [StringLength(250)]
        public string Name { get; set; }
    }
    public class DeleteDepartmentModel
    {
        [Required]
        [StringLength(250)]
        public string Name { get; set; }
    }
}
