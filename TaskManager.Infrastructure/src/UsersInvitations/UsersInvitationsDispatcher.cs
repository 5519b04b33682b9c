/*
 * Sends pending user invitations to the invitations API, one at a time, on behalf of each
 * invitation's sender. Dispatch pulls invitations from the repository until none is left and PUTs
 * each email through the named "UserInvitationsHttpClient". Only an HTTP 200 reply marks the
 * invitation as sent. Any other status, or an exception, leaves it unsent and moves on to the next
 * pending one. A sender who is logged out or not yet schema-upgraded ends the whole run, not just
 * that invitation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Users;
using TaskManager.Infrastructure.EventsQueue;
using TaskManager.Infrastructure.Net.Http;
using System.Net.Http;
using System.Net;
using TaskManager.Application.UserRemovals;

namespace TaskManager.Infrastructure.UsersInvitations
{
    public class UsersInvitationsDispatcher : IDispatchUsersInvitations
    {
        private readonly IUsersInvitationsRepository _usersInvitationsRepository;
        private readonly ILogger<UsersInvitationsDispatcher> _logger;
        private readonly IUserProfilesService _profiles;
        private readonly IHttpClientFactory _httpClientFactory;


        public UsersInvitationsDispatcher(
            IUsersInvitationsRepository usersInvitationsRepository, ILogger<UsersInvitationsDispatcher> logger, IUserProfilesService profiles, IHttpClientFactory httpClientFactory)
        {
            _usersInvitationsRepository = usersInvitationsRepository;
            _logger = logger;
            _profiles = profiles;
            _httpClientFactory = httpClientFactory;
        }


        public async Task Dispatch(CancellationToken cancellationToken)
        {
            _logger.LogTrace("Getting pending invitations");

            // GetNextPending holds a returned invitation back for an hour, so a failed send is
            // retried on a later run.
            while (await _usersInvitationsRepository.GetNextPending() is { } invitation)
            {
                // The check runs after an invitation has already been taken, so on cancellation
                // that invitation is left unsent.
                if (cancellationToken.IsCancellationRequested)
                    return;

                try
                {
                    _logger.LogTrace("Dispatching invitation: senderId: {senderId}, email: {email}", invitation.SenderId, invitation.Email);

                    var sender = await _profiles.GetByUserIdAsync(invitation.SenderId);
                    // A null profile and a profile without credentials both end the run here,
                    // leaving every remaining invitation for a later Dispatch call.
                    if (sender?.HasCredentials != true)
                    {
                        _logger.LogTrace("User {senderId} logged out, returning", invitation.SenderId);
                        return;
                    }

                    // Ends the whole run silently, with no log entry, unlike the logged-out case
                    // above.
                    if (!sender.HasSchemaUpgraded)
                        return;

                    using var httpClient = CreateHttpClient();
                    // The email is escaped as a query value, so "a+b" is sent as "a%2Bb". The body
                    // is empty, and the sender profile is handed to the PutAsync overload along
                    // with the request.
                    using var response = await httpClient.PutAsync(
                        "users/invitations?" + $"email={Uri.EscapeDataString(invitation.Email)}",
                        new StringContent(""),
                        sender,
                        cancellationToken);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Only after an OK reply is the invitation flagged with SetSent and
                        // stored. Without this it would keep coming back from GetNextPending.
                        await _usersInvitationsRepository.Update(
                            invitation.SetSent());

                        _logger.LogTrace("Successfully dispatched invitation: senderId: {senderId}, email: {email}",
                            invitation.SenderId, invitation.Email);
                    }
                    else
                    {
                        _logger.LogTrace("Dispatching invitation failed: senderId: {senderId}, email: {email}",
                            invitation.SenderId, invitation.Email);
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and the loop goes on to the next pending invitation
                    // instead of ending Dispatch.
                    _logger.LogError(e, e.Message);
                }
            }

            _logger.LogTrace("No pending invitations");
        }

        /// <summary>
        /// Each call creates a client from the factory's named configuration. The caller disposes
        /// it through its using declaration.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            return _httpClientFactory.CreateClient("UserInvitationsHttpClient");
        }
    }
}
