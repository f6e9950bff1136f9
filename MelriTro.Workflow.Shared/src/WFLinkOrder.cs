namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Item, Assignment and Process Link order
    /// </summary>
    public enum WFLinkOrder : byte
    {
        /// <summary>
        /// Item is left, Assignment in centre and Process is Right
        /// </summary>
        MainItemAssignment = 1,
        /// <summary>
        /// Each name lists the three parts left to right, following the pattern documented for the
        /// first member.
        /// </summary>
        MainAssignmentItem = 2,
        ItemMainAssignment = 3,
        ItemAssignmentMain = 4,
        AssignmentItemMain = 5,
        AssignmentMainItem = 6
    }
}
