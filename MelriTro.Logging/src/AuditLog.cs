/*
 * Writes audit records through the NLog logger named "AuditLogger", and only when that logger has
 * Trace enabled. Audit checks the level, then Write packs the user, resource, old and new values,
 * description and activity into the properties of one Trace event. IsAuditEnabled reports the same
 * Trace check.
 */
using NLog;
using System;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.Logging
{
    public class AuditLog : IAuditLog
    {

        #region Members             
        private Logger auditLogger;
        #endregion

        #region constructor
        public AuditLog()
        {
            auditLogger = LogManager.GetLogger("AuditLogger");
        }
        #endregion

        #region methods

        public void Audit(Guid? userId, EnumResourceType resourceType, Guid resourceId, string oldValues, string newValues, string description, EnumActivity activity)
        {
            // Whether anything is written depends on the AuditLogger rule in the NLog config. A
            // null userId becomes an empty string through Nullable ToString.
            if (auditLogger.IsTraceEnabled)
                Write(auditLogger, LogLevel.Trace, "AuditingEvent", userId.ToString(), resourceType, resourceId, oldValues, newValues, description, activity);
        }

        private void Write(Logger log, LogLevel level, string customLevel, string userId, EnumResourceType resourceType, Guid resourceId, string oldValues, string newValues, string description, EnumActivity activity)
        {
            // The event message is null, so all the content sits in named properties that a layout
            // must reference.
            var logEvent = new LogEventInfo(level, log.Name, null);
            logEvent.Properties.Add("UserId", userId);
            logEvent.Properties.Add("ResourceType", resourceType.ToString());
            logEvent.Properties.Add("ResourceId", resourceId);
            logEvent.Properties.Add("NewValues", newValues);
            logEvent.Properties.Add("OldValues", oldValues);
            logEvent.Properties.Add("Description", description);
            logEvent.Properties.Add("Activity", activity.ToString());

            // Passing AuditLog as the wrapper type makes NLog look for the call site above this
            // class.
            log.Log(typeof(AuditLog), logEvent);
        }

        #endregion

        #region public methods
        public bool IsAuditEnabled()
        {
            return auditLogger.IsTraceEnabled;
        }
        #endregion
    }
}
