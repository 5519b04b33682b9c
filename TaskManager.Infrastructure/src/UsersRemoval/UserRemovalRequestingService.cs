/*
 * Asks the users-removal API to remove a user by sending an empty PUT to
 * "/users/removal/requests". The request is tagged with that user's profile and goes through the
 * named client registered by UsersRemovalHttpClient.
 */
using System.Net.Http;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Application.UserRemovals;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.UsersRemoval
{
    public class UserRemovalRequestingService : IRequestUserRemoval
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserProfilesService _userProfiles;


        public UserRemovalRequestingService(
            IHttpClientFactory httpClientFactory, IUserProfilesService userProfiles)
        {
            _httpClientFactory = httpClientFactory;
            _userProfiles = userProfiles;
        }


        public async Task RequestRemoval(Id<User> userId)
        {
            using var httpClient = CreateHttpClient();

            using var request = new HttpRequestMessage(HttpMethod.Put, "/users/removal/requests");
            // The profile is fetched for the given user id and attached to the request before
            // sending, so that user's credentials go with the call.
            request.SetUserProfile(await _userProfiles.GetByUserIdAsync(userId));

            // The response status is checked, so a non-success reply throws from this
            // method.
            using var response = await httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
        }


        private HttpClient CreateHttpClient()
        {
            // Uses the same NAME constant as the registration, so this client gets the base
            // address and handler chain configured there.
            return _httpClientFactory.CreateClient(UsersRemovalHttpClient.NAME);
        }
    }
}
