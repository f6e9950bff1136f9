namespace MelriTro.Workflow
{
    /// <summary>
    /// A document linked to a process started through StartProcessContext.
    /// </summary>
    public class WFLinkedDocument
    {
    }
}
