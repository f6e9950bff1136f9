namespace MelriTro.Workflow
{
    /// <summary>
    /// The kind of a process definition (ProcDef.ProcessType); 0 is a definition run for data.
    /// </summary>
    public enum ProcessType : byte
    {
        DataWorkflow = 0,
        FormWorkflow = 1
    }

    /// <summary>
    /// Kinds of assignment shown in a process's history, by the activity type stored as the
    /// assignment's AssignmentType.
    /// </summary>
    public enum PluginType : byte
    {
        Peformer = Shared.WFActivityType.Activity,
        Reporting = Shared.WFActivityType.Approval,
        NotePad = Shared.WFActivityType.Notification
    }
}
