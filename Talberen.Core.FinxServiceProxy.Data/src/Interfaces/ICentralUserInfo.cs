/*
 * Describes a user's profile and ids; DisplayLoginName has only a getter, so it cannot be set
 * through this interface.
 */
using System;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ICentralUserInfo
    {
        string Department { get; set; }

        string Email { get; set; }

        string JobTitle { get; set; }

        string LoginName { get; set; }

        string Mobile { get; set; }

        string Name { get; set; }

        int UserInfoId { get; set; }

        int UserTypeId { get; set; }

        string DisplayLoginName { get; }

        Guid UserId { get; set; }

    }
}
