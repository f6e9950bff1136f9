/*
 * Contract for writing audit entries for resource changes and for checking whether auditing is
 * enabled.
 */
using System;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra
{
    public interface IAuditLog
    {
        void Audit(Guid? userId, EnumResourceType resourceType, Guid resourceId, string oldValues, string newValues, string description, EnumActivity activity);

        bool IsAuditEnabled();
    }
}
