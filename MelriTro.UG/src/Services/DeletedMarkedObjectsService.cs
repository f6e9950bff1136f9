/*
 * Records that an object has been marked for deletion by adding a new tracking row through the
 * repository. The row is stamped with the current user and the UTC time, and starts with a not-set
 * delete status, step 0 and empty error and log text.
 */
using System;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Enums;
using MelriTro.Workflow.Shared;

namespace MelriTro.UG.Services
{
    public class DeletedMarkedObjectsService : IDeletedMarkedObjectsService
    {
        private readonly IDeletedMarkedObjectsRepository deletedmarkedObjectsRepository;

        private readonly FinxContext finxContext;

        public DeletedMarkedObjectsService(IDeletedMarkedObjectsRepository deletedmarkedObjectsRepository, FinxContext finxContext)
        {
            this.deletedmarkedObjectsRepository = deletedmarkedObjectsRepository;
            this.finxContext = finxContext;
        }

        public ServiceResponse<bool> LogDeletedMarkedObject(Guid ObjectId, ItemLevel ObjectType, string ObjectName)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            DeletedMarkedObjects deletedmarkedObjectToJsonAudit = new DeletedMarkedObjects();
            deletedmarkedObjectToJsonAudit.Id = Guid.NewGuid();
            deletedmarkedObjectToJsonAudit.ObjectID = ObjectId;
            // The enum is stored as its underlying integer value.
            deletedmarkedObjectToJsonAudit.ObjectType = Convert.ToInt32(ObjectType);
            deletedmarkedObjectToJsonAudit.ObjectName = ObjectName;
            // MarkedBy is read from the shared context, so the call needs a logged-in user id set
            // there.
            deletedmarkedObjectToJsonAudit.MarkedBy = finxContext.LoggedInUserId.Value;
            deletedmarkedObjectToJsonAudit.MarkedDate = DateTime.UtcNow;
            deletedmarkedObjectToJsonAudit.DeleteStatus = Convert.ToInt32(DeleteStatus.StatusNotSet);
            deletedmarkedObjectToJsonAudit.Step = 0;
            deletedmarkedObjectToJsonAudit.Error = string.Empty;
            deletedmarkedObjectToJsonAudit.Logs = string.Empty;
            deletedmarkedObjectsRepository.Add(deletedmarkedObjectToJsonAudit);

            // The response is returned as created; nothing from the Add call is copied into it.
            return serviceResponse;
        }
    }
}
