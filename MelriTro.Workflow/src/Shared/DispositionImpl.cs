/*
 * Stores a disposition type code given at construction, together with an injected logger, and
 * exposes that code through the settable Type property; the two public constants give the codes 1
 * and 2 names.
 */
using Microsoft.Extensions.Logging;
using System;

namespace MelriTro.Workflow.Shared
{
    public class DispositionImpl : IWFDisposition
    {
        private readonly ILogger<DispositionImpl> logger;

        #region PUBLIC Constructor
        /// <summary>
        /// theType is stored as given and is not checked against NO_APPROVAL_TYPE or APPROVAL_TYPE.
        /// </summary>
        public DispositionImpl(int theType, ILogger<DispositionImpl> logger)
        {
            this.logger = logger;
            this.Type = theType;
        }
        #endregion

        #region IWFDisposition Members
        public void Approved(WFContext theContext, WFProcessModel process, string container, Guid referenceId)
        {
            throw new NotImplementedException();
        }

        public void Completed(WFContext theContext, WFProcessModel process, string container, Guid referenceId)
        {
            throw new NotImplementedException();
        }

        public void Rejected(WFContext theContext, WFProcessModel process, string container, Guid referenceId)
        {
            throw new NotImplementedException();
        }

        public void Canceled(WFContext theContext, WFProcessModel process, string container, Guid referenceId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region PUBLIC Constants
        public const int NO_APPROVAL_TYPE = 1;
        public const int APPROVAL_TYPE = 2;
        #endregion

        #region PUBLIC Properties
        /// <summary>
        /// This is the only constructor and it always assigns theType, so Type is 0 only if 0 is
        /// passed; the public setter lets callers change it afterwards.
        /// </summary>
        public int Type { get; set; } = 0;
        #endregion
    }
}
