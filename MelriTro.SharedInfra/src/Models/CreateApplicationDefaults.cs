/*
 * Request shape for creating application defaults: one scope, one category and an optional
 * solution id sit beside a list of key-value pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class CreateApplicationDefaults
    {
        public EnumScope Scope { get; set; }
        public EnumKeyCategory Category { get; set; }
        public Guid? SolutionId { get; set; }
        public List<CategoryDetails> categoryDetails { get; set; }
    }

    public class CategoryDetails
    {
        /// <summary>
        /// Key names over 50 characters fail validation, while null passes; KeyValue has no limit.
        /// </summary>
        [StringLength(50)]
        public string KeyName { get; set; }

        public string KeyValue
        { get; set; }

    }
}
