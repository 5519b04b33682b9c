/*
 * Tells SignalR which user a hub connection belongs to by using the id of the current user
 * profile; the connection argument itself is ignored. When there is no current profile it returns
 * null, and the connection then has no user id.
 */
using Microsoft.AspNetCore.SignalR;
using TaskManager.Application;

namespace TaskManager.Local.Api.Infrastructure.Messages.SignalR
{
    public class ConnectionUserIdProvider : IUserIdProvider
    {
        private readonly IUserProfilesService _userProfilesService;
        
        public ConnectionUserIdProvider(IUserProfilesService userProfilesService)
        {
            _userProfilesService = userProfilesService;
        }
        
        public string GetUserId(HubConnectionContext connection)
        {
            var signalrUserProfile = _userProfilesService.GetCurrentUserProfile();

            string userId = null;
            if (signalrUserProfile is not null)
            {
                userId = signalrUserProfile.UserId.Value.ToString();
            }

            return userId;
        }
    }
}
