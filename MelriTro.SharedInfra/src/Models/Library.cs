using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Adds stored fields to the request shape of LibraryPost, so the validation attributes
    /// inherited from the base also apply to it.
    /// </summary>
    public class Library : LibraryPost
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid id { get; set; }
        /// <summary>
        /// Gets or sets the reference identifier2.
        /// </summary>
        /// <value>
        /// The reference identifier2.
        /// </value>
        public Guid RefId2 { get; set; }

        /// <summary>
        /// Gets or sets the tenant identifier.
        /// </summary>
        /// <value>
        /// The tenant identifier.
        /// </value>
        public Guid TenantId { get; set; }
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public EnumState state { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public Guid CreatedBy { get; set; }
        /// <summary>
        /// Gets or sets the name of the created by display.
        /// </summary>
        /// <value>
        /// The name of the created by display.
        /// </value>
        public string CreatedByDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the created date.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        public DateTime? CreatedDate { get; set; }
        /// <summary>
        /// Gets or sets the modified by.
        /// </summary>
        /// <value>
        /// The modified by.
        /// </value>
        public Guid? ModifiedBy { get; set; }
        /// <summary>
        /// Gets or sets the name of the modified by display.
        /// </summary>
        /// <value>
        /// The name of the modified by display.
        /// </value>
        public string ModifiedByDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the modified date.
        /// </summary>
        /// <value>
        /// The modified date.
        /// </value>
        public DateTime? ModifiedDate { get; set; }

    }
    /// <summary>
    /// Type is only required on create, which is why it lives here and not in LibraryPut.
    /// </summary>
    public class LibraryPost : LibraryPut
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [Required]
        [EnumDataType(typeof(LibraryType))]
        public LibraryType Type { get; set; }
    }
    /// <summary>
    /// RequireWfName decides when WorkFlowName must be set, based on its own rule. Versioning
    /// defaults to true when the request leaves it out.
    /// </summary>
    public class LibraryPut
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [Required]
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the type of the work flow.
        /// </summary>
        /// <value>
        /// The type of the work flow.
        /// </value>
        [Required]
        [EnumDataType(typeof(WorkFlowType))]
        public WorkFlowType workFlowType { get; set; }
        /// <summary>
        /// Gets or sets the name of the work flow.
        /// </summary>
        /// <value>
        /// The name of the work flow.
        /// </value>
        [RequireWfName]
        public string WorkFlowName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether versioning is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if versioning is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Versioning { get; set; } = true;

    }
}
