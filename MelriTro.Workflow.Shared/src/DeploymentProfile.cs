/*
 * A named deployment profile whose DeploymentVariants public field, unlike the auto-properties,
 * stays null until assigned.
 */
using System.Collections.Generic;

namespace MelriTro.Workflow.Shared
{
    public class DeploymentProfile
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Status { get; set; }

        public Dictionary<string, DeploymentVariant> DeploymentVariants;
    }
}
