/*
 * A SignalR hub that only clients passing authorization can connect to.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace TaskManager.Local.Api.Infrastructure.Messages.SignalR
{
    [Authorize]
    public class MessagesHub : Hub
    {
        public void Publish()
        {

        }
    }
}
