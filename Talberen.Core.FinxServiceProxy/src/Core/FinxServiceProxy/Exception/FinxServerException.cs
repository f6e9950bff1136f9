namespace Talberen.Core.FinxServiceProxy.Exception
{
    /// <summary>
    /// Failure reported by the Finx server itself
    /// </summary>
    public class FinxServerException : System.Exception
    {
    }
}
