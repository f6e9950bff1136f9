using System;
using System.Collections;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra;

namespace MelriTro.Workflow
{

    /// <summary>
    /// Links a parent process to a subprocess and the node tag where they synchronise. Setters mark
    /// the record dirty.
    /// </summary>
    public class WFSubProcRegistry
    {
        private readonly ILogger<WFSubProcRegistry> logger = null;

        /// <summary>
        /// -1 means no id has been assigned yet.
        /// </summary>
        private long _id = -1L;
        private Guid? _processId;
        private Guid? _subProcessId;
        private int _syncNodeTag = 0;

        private int _status = 0;
        private DateTime _creationDate;
        private DateTime _completeDate;
        private string _returned = "";

        /// <summary>
        /// Starts dirty, so even a default-built record counts as changed.
        /// </summary>
        private bool _dirty = true;


        /**
         * Constructor
         */
        public WFSubProcRegistry()
        {
        }

        public WFSubProcRegistry(Guid? theProcessId, Guid? theSubProcessId, int theNodeTag)
        {
            _processId = theProcessId;
            _subProcessId = theSubProcessId;
            _syncNodeTag = theNodeTag;
            // Creation time is stored in UTC.
            _creationDate = DateTime.Now.ToUniversalTime();
            _dirty = true;
        }

        public WFSubProcRegistry(Guid theProcessId, Guid theSubProcessId)
        {
            _processId = theProcessId;
            _subProcessId = theSubProcessId;
            // This overload always uses sync node 0.
            _syncNodeTag = 0;
            _creationDate = DateTime.Now.ToUniversalTime();
            _dirty = true;
        }


        /**
         * Get the id
         * @return the id
         */
        public long getId()
        {
            return _id;
        }


        /**
         * Set the id
         * @param id the id
         */
        public void setId(long id)
        {
            _id = id;
        }


        /// <summary>
        /// Only this setter and setDirty(false) can clear the flag. Every other setter sets it
        /// again.
        /// </summary>
        public void setDirty(bool flag)
        {
            _dirty = flag;
        }


        public bool isDirty()
        {
            return _dirty;
        }


        /**
         * Set the sub process id
         * @param id the sub process id
         */
        public void setSubProcessId(Guid id)
        {
            _subProcessId = id;
            _dirty = true;
        }


        /**
         * Get the sub process id
         * @return the sub process id
         */
        public Guid? getSubProcessId()
        {
            return _subProcessId;
        }


        /**
         * Set the process id
         * @param id the process id
         */
        public void setProcessId(Guid id)
        {
            _processId = id;
            _dirty = true;
        }


        /**
         * Get the process id
         * @return the process id
         */
        public Guid? getProcessId()
        {
            return _processId;
        }


        /**
         * Set the sync node
         */
        public void setSyncNode(int nodeTag)
        {
            _syncNodeTag = nodeTag;
            _dirty = true;
        }


        /**
         * Get the sync node
         * @return the sync node
         */
        public int getSyncNode()
        {
            return _syncNodeTag;
        }


        /**
         * Set the creation date
         * @param date the creation date
         */
        public void setCreationDate(DateTime date)
        {
            _creationDate = date;
            _dirty = true;
        }


        /**
         * Set the completion date
         * @param date the completion date
         */
        public void setCompleteDate(DateTime date)
        {
            _completeDate = date;
            _dirty = true;
        }


        /**
         * Set the status
         * @param status the status
         */
        public void setStatus(int status)
        {
            _status = status;
            _dirty = true;
        }


        /**
         * Get the status
         * @return the status
         */
        public int getStatus()
        {
            return _status;
        }


        /// <summary>
        /// Always returns an empty array whatever the expression.
        /// </summary>
        public static WFSubProcRegistry[] query(WFContext context, string exp)
        {
            ArrayList result = new ArrayList();
            return (result.ToArray(typeof(WFSubProcRegistry)) as WFSubProcRegistry[]);
        }


        /// <summary>
        /// Always returns an empty array, ignoring all arguments.
        /// </summary>
        public static WFSubProcRegistry[] query(WFContext context, string exp, string pstrProcessId)
        {
            ArrayList result = new ArrayList();
            return (result.ToArray(typeof(WFSubProcRegistry)) as WFSubProcRegistry[]);
        }


        private void loadAttributes()
        {
        }


        public void store(WFContext context)
        {
        }
    }

}
