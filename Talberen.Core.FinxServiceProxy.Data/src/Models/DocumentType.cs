namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// DocumentType that need to open by using client tool add-in.
    /// DataDoc is indentified for Data File Documents.
    /// Script is for identify Script Files
    /// </summary>
    public enum DocumentType
    {
        /// <summary>
        /// ScriptDoc is 0 and is therefore the default.
        /// </summary>
        ScriptDoc,
        DataDoc
    }
}
