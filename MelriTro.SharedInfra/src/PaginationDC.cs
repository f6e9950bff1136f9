/*
 * Holds a list of task content type strings and has no other members.
 */
using System.Collections.Generic;

namespace MelriTro.SharedInfra
{
    public class PaginationDC
    {
        public List<string> taskContentType { get; set; }
    }
}
