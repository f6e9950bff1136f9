/*
 * Pairs an integer status with a System.Data DataTable of result rows.
 */
using System.Data;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class AsyncDataConnectionResponse
    {
        public int Status { get; set; }
        public DataTable Data { get; set; }
    }
}
