/*
 * Keeps HttpClient's process-wide default proxy in line with the operating system's proxy
 * settings. The first SystemWebHttpProxy constructed creates one shared implementation:
 * WinetWebProxy on Windows, DefaultSystemWebHttpProxy elsewhere. Refresh on any instance passes
 * through to that shared implementation. On Windows, Refresh reads the Internet Settings registry
 * values. It then sets HttpClient.DefaultProxy either to a proxy parsed from the http= entry or to
 * an address-less proxy.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using TaskManager.Infrastructure.Networking;

namespace TaskManager.Local.Api.Infrastructure.Networking
{
    internal class SystemWebHttpProxy : ISystemWebProxy
    {
        /// <summary>
        /// Static, so every SystemWebHttpProxy shares one implementation; later constructors leave
        /// it untouched and do not use their logger factory.
        /// </summary>
        private static ISystemWebProxy Instance;
        private static readonly object _syncRoot = new object();

        public SystemWebHttpProxy(ILoggerFactory loggerFactory)
        {
            // The outer test skips the lock once Instance is set. The inner test stops two threads
            // that both passed the outer test from each creating an instance.
            if (Instance == null)
            {
                lock (_syncRoot)
                {
                    if (Instance == null)
                    {
                        var logger = loggerFactory.CreateLogger("Networking.SystemWebProxy");
                        
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            logger.LogInformation("Using WinetWebProxy as system web proxy");
                            Instance = new WinetWebProxy(loggerFactory);
                        }
                        else
                        {
                            logger.LogInformation("Using DefaultSystemWebHttpProxy as system web proxy");
                            Instance = new DefaultSystemWebHttpProxy();
                        }
                    }
                }                
            }            
        }

        public void Refresh()
        {
            if (Instance != null)
            {
                Instance.Refresh();
            }
        }
    }
    
    public class WinetWebProxy : ISystemWebProxy
    {
        private readonly ILogger _logger;

        public WinetWebProxy(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Networking.WinetWebProxy");
        }

        /// <summary>
        /// HttpClient.DefaultProxy is static, so the result applies to every client in the process
        /// that uses the default proxy.
        /// </summary>
        public void Refresh()
        {
            if (INetSettings.IsProxyEnabled)
            {
                HttpClient.DefaultProxy = GetSystemWebProxy(INetSettings.ProxyServer);
            }
            else
            {
                Log.ProxyDisabled(_logger);
                HttpClient.DefaultProxy = DisabledProxy;
            }
        }

        /// <summary>
        /// Group 1 captures the host after http= up to the first colon followed by digits, and
        /// group 3 captures those digits. For example, http=myproxy:3128;https=other:443 gives host
        /// myproxy and port 3128. A string with no http= entry, or with no port on it, does not
        /// match.
        /// </summary>
        private static readonly Regex ProxyRegex = new Regex("http=(.*?)(:(\\d+))");
        private static readonly IWebProxy DisabledProxy = new NoWebProxy();
        
        private IWebProxy GetSystemWebProxy(string proxyServer)
        {
            var match = ProxyRegex.Match(proxyServer);

            if (match.Success)
            {
                Log.ProxyParsed(_logger, match.Value);
                
                var address = match.Groups[1].Value;
                
                // The regex captures only digits here, so the fallback to port 80 applies when
                // those digits exceed the int range.
                if (!int.TryParse(match.Groups[3].Value, out var port))
                {
                    port = 80; // default
                }

                return new WebProxy(address, port);
            }
            else
            {
                Log.CannotParseProxyServer(_logger, proxyServer);
                return DisabledProxy;
            }
        }
        
        /// <summary>
        /// A WebProxy with no address, so requests go straight to their destination; one shared
        /// instance stands for the disabled state.
        /// </summary>
        private class NoWebProxy : WebProxy
        {
        }

        /// <summary>
        /// Each message is defined once through LoggerMessage.Define, so every call reuses a cached
        /// delegate.
        /// </summary>
        private static class Log
        {
            public static void ProxyDisabled(ILogger logger) => ProxyDisabledMessage(logger, null);

            public static void CannotParseProxyServer(ILogger logger, string proxyServer)
                => CannotParseProxyServerMessage(logger, proxyServer, null);

            public static void ProxyParsed(ILogger logger, string proxyAddress) =>
                ProxyServerParsedMessage(logger, proxyAddress, null);
            
            private static readonly Action<ILogger, Exception> ProxyDisabledMessage =
                LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(ProxyDisabled)),"Proxy disabled");

            
            private static readonly Action<ILogger, string, Exception> CannotParseProxyServerMessage =
                LoggerMessage.Define<string>(
                    LogLevel.Debug,
                    new EventId(0, nameof(CannotParseProxyServer)),
                    "Cannot parse proxy server address: {proxyAddress}");
            
            private static readonly Action<ILogger, string, Exception> ProxyServerParsedMessage =
                LoggerMessage.Define<string>(
                    LogLevel.Trace,
                    new EventId(0, "ProxyServerParsed"),
                    "Proxy server address: {proxyAddress} parsed");
        }
    }
}
