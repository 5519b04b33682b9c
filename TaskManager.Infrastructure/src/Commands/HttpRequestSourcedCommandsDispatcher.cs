/*
 * Forwards commands to the command bus together with a source that describes the current HTTP
 * request. The source id is always "user", and the device id is read from the request. When the
 * signed-in user is impersonated, both overloads return an empty string and nothing is sent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using TaskManager.Infrastructure.Mvc;

namespace TaskManager.Infrastructure.Commands
{
    public class HttpRequestSourcedCommandsDispatcher : IDispatchCommand
    {
        private readonly ICommandsBus _commandsBus;
        private readonly IHttpContextAccessor _contextAccessor;

        public HttpRequestSourcedCommandsDispatcher(ICommandsBus commandsBus, IHttpContextAccessor contextAccessor)
        {
            _commandsBus = commandsBus;
            _contextAccessor = contextAccessor;
        }

        public Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand
        {
            if (IsUserImpersonated())
            {
                // Impersonated user should not be able to generate command commands
                return Task.FromResult(string.Empty);
            }

            // Needs a current HttpContext. IsUserImpersonated lets a call without a context
            // through, and then this line reads Request from it.
            var commandSource = new HttpRequestCommandSource(_contextAccessor.HttpContext.Request);

            return _commandsBus.SendAsync(command, commandSource);
        }

        public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand
        {
            if (IsUserImpersonated())
            {
                // Impersonated user should not be able to generate command commands
                return Task.FromResult(string.Empty);
            }

            var commandSource = new HttpRequestCommandSource(_contextAccessor.HttpContext.Request);

            return _commandsBus.SendAsync(commands, commandSource);
        }

        /// <summary>
        /// A missing HttpContext counts as not impersonated.
        /// </summary>
        private bool IsUserImpersonated()
        {
            var context = _contextAccessor.HttpContext;

            if (context == null)
            {
                return false;
            }

            return context.User.IsUserImpersonated();
        }

        /// <summary>
        /// A new source is built for each send from the request of that moment.
        /// </summary>
        private class HttpRequestCommandSource : ICommandSource
        {
            public HttpRequestCommandSource(HttpRequest request)
            {
                SourceId = "user";
                DeviceId = request.GetDeviceId();
            }

            public string SourceId { get; }
            public DeviceId DeviceId { get; }
        }
    }
}
