/*
 * Declares the job status and payload type enums.
 */
using System;
using Newtonsoft.Json;

namespace MelriTro.SharedInfra.Models.IS
{
    public enum EnumJobStatus
    {
        /// <summary>
        /// EnQueued starts at 1, so the later members run from 2 to 6, and 0, the default value,
        /// matches no member.
        /// </summary>
        EnQueued = 1,
        Processing,
        Indeterminate,
        Finished,
        Deleted,
        Aborted
    }

    public enum PayloadType
    {
        Object,
        Json,
        Soap,
        FlowT
    }
}
