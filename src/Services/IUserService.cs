/*
 * Declares read-only access to the UserInfo list and the current user's record, plus an async
 * LoadUserInfos that returns a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace ActOutlookAddIn.Services
{
    public interface IUserService
    {
        List<UserInfo> UserInfos { get; }
        UserInfo CurrentUserInfo { get; }
        Task<bool> LoadUserInfos();
    }
}
