namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Values are implicit from User at 0, so inserting or reordering a member shifts every stored
    /// number after it; only append.
    /// </summary>
    public enum EnumResourceType
    {
        User = 0,
        License,
        Deploy,
        ActiveDirectory,
        SAPServers,
        Title,
        Department,
        Workflow,
        TeamSpace,
        OutOfOfficeDelegation,
        Prefernces,
        ComposerSolution,
        FormSolution,
        ExcelSolution,
        DraftSolution,
        UpdateConfiguration,
        ImageConfiguration,
        DataFile,
        SapCreds,
        Library,
        Policy,
        EmailTemplate,
        Databases,
        Performer,
        ExternalWebService,
        Solution,
        DataITem,
        Infra
    }
}
