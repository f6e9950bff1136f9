/*
 * Seven public string fields with no logic, filled directly by callers; all start null.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class AsyncDataConnectionOptionFilter
    {
        public string llabel;
        public string lvalue;
        public string op;
        public string rlabel;
        public string rvalue;
        public string rtype;
        public string andor;

    }
}
