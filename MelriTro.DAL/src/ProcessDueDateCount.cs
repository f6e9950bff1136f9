/*
 * Counts per solution, app and library, with one int per bucket: not due soon, due soon, overdue,
 * opened today, closed today and faulted. A bucket left unset stays 0.
 */
using System;

namespace MelriTro.DAL
{
   public  class ProcessDueDateCount
    {        

        public string SolutionName { get; set; }

        public string AppName { get; set; }

        public Guid SolutionId { get; set; }

        public Guid AppId { get; set; }

        public Guid LibraryId { get; set; }

        public int NotDueSoon { get; set; }

        public int DueSoon { get; set; }

        public int OverDue { get; set; }

        public int Opentoday { get; set; }

        public int ClosedToday { get; set; }

        public int Faulted { get; set; }

    }
}
