using System;
using System.Collections;
using System.Linq;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{
    /// <summary>
    /// Encapsulates the WF context together with the process, assignment and process definitions
    /// that make up a unit of work.
    /// </summary>
    public class SVTransactionContext : IDisposable
    {
        private WFContextHelper contextWrapper;
        private WFAssignmentModel assignment;
        private WFProcessModel process;
        private WFProcDefModel[] processDefs;
        /// <summary>
        /// This is Guid.Empty until a caller sets it.
        /// </summary>
        private Guid statusMessageGuid;
        /// <summary>
        /// These collections are created with every instance but are not read or written anywhere
        /// in this class.
        /// </summary>
        private ArrayList webs = new ArrayList();
        private ArrayList sites = new ArrayList();
        private Hashtable urlToGuidHashtable = new Hashtable();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="theContextWrapper">WF context wrapper, generated from context from a factory function</param>
        public SVTransactionContext(WFContextHelper theContextWrapper) : base()
        {
            // The wrapper is stored as given. A null wrapper is accepted and makes no difference
            // to GetContext.
            contextWrapper = theContextWrapper;
        }

        /// <summary>
        /// Gets wrapper context.
        /// </summary>
        /// <returns>Always null.</returns>
        public WFContext GetContext()
        {
            // The wrapper is checked, but nothing is read from it, so the result stays null in
            // every case.
            WFContext result = null;

            if (contextWrapper != null)
            {
            }

            return result;
        }

        /// <summary>
        /// Gets or sets the assigment that represents a unit of work in a transaction.
        /// </summary>
        public WFAssignmentModel Assignment
        {
            set
            {
                this.assignment = value;
            }
            get
            {
                return this.assignment;
            }
        }

        /// <summary>
        /// Gets or sets the process that represents a unit of work in a transaction.
        /// </summary>
        public WFProcessModel Process
        {
            set
            {
                this.process = value;
            }
            get
            {
                return this.process;
            }
        }

        /// <summary>
        /// Gets or sets the process definitions used in this transaction.
        /// </summary>
        public WFProcDefModel[] ProcessDefs
        {
            set
            {
                this.processDefs = value;
            }
            get
            {
                return this.processDefs;
            }
        }

        /// <summary>
        /// Gets or sets the status message guid from the site.
        /// </summary>
        public Guid StatusMessageGuid
        {
            set
            {
                 this.statusMessageGuid = value;
            }

            get
            {
                return this.statusMessageGuid;
            }
        }

        /// <summary>
        /// Standard dispose pattern. Finalization is suppressed even though the managed branch
        /// currently releases nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }
    }
}
