/*
 * Pairs a list of resolved UserModel entries with a ParticipantResolverResultType value.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System.Collections.Generic;
    using MelriTro.SharedInfra.Models;

    public class ParticipantResolverResult
    {
        public List<UserModel> Users { get; set; }
        public ParticipantResolverResultType ResultType { get; set; }
    }
}
