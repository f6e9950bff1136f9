/*
 * Declares a synchronous call that records one deleted-marked object by its id, ItemLevel type and
 * name.
 */
using System;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.IServices.UG
{
    public interface IDeletedMarkedObjectsService
    {
        ServiceResponse<bool> LogDeletedMarkedObject(Guid ObjectId, ItemLevel ObjectType, string ObjectName);
    }
}
