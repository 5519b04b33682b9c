/*
 * Answers whether the remote event streams server is online by delegating to
 * ServerMonitor.CheckIsOnline. It passes the configured base address, the logger factory and the
 * system web proxy. The base address is read once, in the constructor, so a later change to the
 * configuration is not picked up by an existing instance.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Networking;
using TaskManager.Infrastructure.Remoting;

namespace TaskManager.Infrastructure.Synchronization {
    public class CentralServerObserverService : IMonitorRemoteEventsServer {
        private readonly ILoggerFactory _loggerFactory;
        private readonly Uri            _uri;
        private readonly ISystemWebProxy _systemWebProxy;

        public CentralServerObserverService(
                                            IConfigureRemoteEventStreams configuration,
                                            ILoggerFactory               loggerFactory,
                                            ISystemWebProxy              systemWebProxy) {
            _loggerFactory  = loggerFactory;
            _systemWebProxy = systemWebProxy;
            _uri            = configuration.BaseAddress;
        }

        public Task<bool?> IsOnline() => ServerMonitor.CheckIsOnline(_uri, _loggerFactory, _systemWebProxy);
    }
}
