/*
 * Base action result holding a success flag, error codes and log lines.
 */
using System.Collections.Generic;

namespace Talberen.IntSvr.Business.ProcessorActions.Interfaces
{
    public class IOutputData
    {
        public bool Success { get; set; }
        /// <summary>
        /// This list stays null unless a subclass creates it.
        /// </summary>
        public List<string> Error { get; set; }
        public List<string> RoiLog { get; set; }
    }
}
