/*
 * HTTP delegating handler that turns an unreachable server into a RemoteServerIsOffline exception.
 * Before each request it asks ServerMonitor whether the target is online and fails fast if it is
 * not. It also maps socket errors in a narrow error-code range, found anywhere in the exception
 * chain, to the same exception. Any other failure is rethrown unchanged.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Common.Remoting;
using TaskManager.Extensions;
using TaskManager.Infrastructure.Networking;

namespace TaskManager.Infrastructure.Remoting
{
    public class OfflineServerHttpMessageHandler : DelegatingHandler
    {
        /// <summary>
        /// Lower bound of the socket error-code range treated as offline; the range covers this
        /// value plus the next five.
        /// </summary>
        private const int UnableToConnect = 10060;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ISystemWebProxy _systemWebProxy;

        public OfflineServerHttpMessageHandler(ILoggerFactory loggerFactory, ISystemWebProxy systemWebProxy)
        {
            _loggerFactory = loggerFactory;
            _systemWebProxy = systemWebProxy;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var isOnline = await ServerMonitor.CheckIsOnline(request.RequestUri, _loggerFactory, _systemWebProxy);
            // A null result (unknown) is treated the same as false, so the request is only sent
            // when the check returns true.
            if (isOnline.GetValueOrDefault() == false)
                throw new RemoteServerIsOffline();
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch (HttpRequestException ex)
            {
                var socketException = GetInnerException<SocketException>(ex);
                // Error codes 10060 through 10065 inclusive count as offline. For example, 10062
                // is converted, while 10054 falls outside the range and is rethrown.
                if (socketException != null && socketException.ErrorCode >= UnableToConnect && socketException.ErrorCode <= (UnableToConnect + 5))
                        throw new RemoteServerIsOffline(socketException);
                // Bare throw keeps the original stack trace for all other HTTP failures.
                throw;
            }
        }

        /// <summary>
        /// Depth-first search for the first exception of type T, starting with e itself.
        /// </summary>
        private T? GetInnerException<T>(Exception e) where T : Exception
        {
            if (e is T found)
                return found;
            // Stops here when there is no inner exception, even for an AggregateException.
            if (e.InnerException == null)
                return default;
            // An AggregateException is searched across every entry in InnerExceptions in order,
            // and the first match wins. Any other exception follows its single InnerException
            // chain.
            if ((e is AggregateException aggregateException))
            {
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    var innerFind = GetInnerException<T>(innerException);
                    if (innerFind != null)
                        return innerFind;
                }
            }
            else
                return GetInnerException<T>(e.InnerException);
            return default;
        }
    }
}
