/*
 * Declares access to workflow variables and activity outcomes. Variables are read by name,
 * optionally scoped by reference and item Guids, and written by name or by a string reference id.
 * Other members report approval, rejection and vote counts per activity, swimlane role membership
 * and participants, and a nested variables instance.
 */
using System;

namespace MelriTro.Workflow.Shared
{
    public interface IWFVariables
    {
        object getVariable(string varName);
        object getVariable(Guid referenceID, Guid itemId, string varName);

        object GetNativeVariable(string varName);
        object GetNativeVariable(Guid referenceID, Guid itemId, string varName);

        object[] getVariables(string varName);

        void setVariable(string varName, object val);
        void setVariable(string referenceID, string varName, object val);

        bool isApproved(string activityName);

        bool isExplicitlyApproved(string activityname);

        bool isAutoApproved(string activityname);


        bool isRejected(string activityName);

        bool inRole(string swimLane, string roleName);

        bool IsAssignmentValid(string theSwimLane);

        String SwimlaneParticipants(string theSwimlane);


        int getApprovedVotes(string activityName);
        int getRejectedVotes(string activityName);

        IWFVariables getSubVariableInt();
    }
}
