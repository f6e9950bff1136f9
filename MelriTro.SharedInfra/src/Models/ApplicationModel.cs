/*
 * Carries an optional teamspace id and an optional solution id; both are null unless set.
 */
using Microsoft.AspNet.OData.Query;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.SharedInfra.Models
{

    public class ApplicationModel
    {
        public Guid? TeamspaceId { get; set; }
        public Guid? SolutionId { get; set; }
    }
}
