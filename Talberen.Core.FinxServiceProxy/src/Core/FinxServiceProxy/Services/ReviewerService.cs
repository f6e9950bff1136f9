/*
 * Fetches lists of FinxUserInfo from Finx routes for reviewers and reassignees; each call builds a
 * route, issues a GET through BaseService.RequestAs and deserialises the result. GetbyId lets
 * request errors reach the caller, while GetReassignee and GetUserList log the stack trace and
 * return an empty list instead.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Extensions.Logging;
    using Talberen.Common.Logging;
    using Talberen.Core.FinxServiceProxy.Data.Models;

    public class ReviewerService : BaseService
    {
        public List<FinxUserInfo> GetbyId(string[] id)
        {
            TalberenLogger.Instance.LogInformation("ReviewerService GetbyID start");
            // Only the first element of id is used, and it is appended directly after
            // ReviewersUrl, so the array must hold at least one entry.
            string routeUrl = UtilityFunctions.CombineUrl(BaseService.FinxBaseUrl, ReviewersUrl + id[0] + "/users");
            TalberenLogger.Instance.LogDebug("routeurl : " + routeUrl);
            List<FinxUserInfo> users = null;
            users = this.RequestAs<List<FinxUserInfo>>(RequestType.GET, routeUrl, null);
            TalberenLogger.Instance.LogInformation("ReviewerService GetById complete");
            return users;
        }

        public List<FinxUserInfo> GetReassignee(string assignmentId)
        {
            TalberenLogger.Instance.LogInformation("GetReassignee for workflow start");
            // Unlike GetbyId, this route is combined with ReAssigneesUrl alone and not with
            // FinxBaseUrl.
            string routeUrl = UtilityFunctions.CombineUrl(ReAssigneesUrl, assignmentId);
            TalberenLogger.Instance.LogDebug("routeurl : " + routeUrl);
            // The list starts empty so that a failed request still returns a non-null result.
            List<FinxUserInfo> users = new List<FinxUserInfo>();
            try
            {
                users = this.RequestAs<List<FinxUserInfo>>(RequestType.GET, routeUrl, null);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError(ex.StackTrace);
            }
            TalberenLogger.Instance.LogInformation("GetReassignee for workflow complete");
            return users;
        }

        public List<FinxUserInfo> GetUserList(string libraryId, string solutionId)
        {
            TalberenLogger.Instance.LogInformation("GetReassignee for workflow start");
            List<FinxUserInfo> users = new List<FinxUserInfo>();
            try
            {
                // With no solution id, the solution-level URL is filled with "DesignReviewer" and
                // the library id. With a solution id, the template URL receives the role
                // "Reviewer", the library id and the solution id.
                if (string.IsNullOrEmpty(solutionId))
                {
                    users = this.RequestAs<List<FinxUserInfo>>(RequestType.GET, string.Format(GetReviewerListSolutionUrl, "DesignReviewer", libraryId), null);
                }
                else
                {
                    users = this.RequestAs<List<FinxUserInfo>>(RequestType.GET, string.Format(GetReviewerListTemplateUrl, "Reviewer", libraryId, solutionId), null);
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError(ex.StackTrace);
            }
            TalberenLogger.Instance.LogInformation("GetReassignee for workflow complete");
            return users;
        }
    }
}
