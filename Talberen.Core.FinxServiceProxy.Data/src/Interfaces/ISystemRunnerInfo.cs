/*
 * Carries the same eight profile fields as ICentralUserInfo, but without its UserId and get-only
 * DisplayLoginName.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface ISystemRunnerInfo
    {
        string Department { get; set; }

        string Email { get; set; }

        string JobTitle { get; set; }

        string LoginName { get; set; }

        string Mobile { get; set; }

        string Name { get; set; }

        int UserInfoId { get; set; }

        int UserTypeId { get; set; }

    }
}
