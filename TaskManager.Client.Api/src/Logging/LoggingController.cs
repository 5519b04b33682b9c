/*
 * Accepts log entries from client apps without authentication and writes them under the
 * "ClientsLogs" logger category. Each entry is logged inside a scope of named values. These hold
 * the client's app versions and platform, read from the request, and the entry's logger name,
 * stack trace and data. The message itself is logged at the translated level, and the action
 * always answers 200.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Mvc.ClientInfo;

namespace TaskManager.Client.Api.Logging
{
    [ApiVersionNeutral]
    [AllowAnonymous]
    [Route("logs")]
    public class LoggingController : ControllerBase
    {

        private readonly ILoggerFactory _loggerFactory;

        public LoggingController(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        [HttpPost]
        public ActionResult Log(LogEntryModel model)
        {
            var logger = _loggerFactory.CreateLogger("ClientsLogs");
            var appVersions = HttpRequestExtensions.GetClientAppVersion(Request);
            var bundleVersion = appVersions.BundleVersion;
            // When no native version is reported the bundle version stands in; a client sending
            // only bundle version 2.3 logs 2.3 under both keys.
            var nativeVersion = appVersions.NativeVersion ?? bundleVersion;
            var platform = HttpRequestExtensions.GetClientPlatform(Request);
            // The scope wraps only the single Log call, so these values are attached to this entry
            // and are discarded when the using block ends.
            using (logger.BeginScope(new Dictionary<string, object>
            {
                {"ClientAppVersion", bundleVersion},
                {"ClientAppNativeVersion", nativeVersion},
                {"ClientAppPlatform", platform},
                {"ClientLoggerName", model.LoggerName},
                {"ClientStackTrace", model.StackTrace},
                {"ClientData", model.Data}
            }))
            {
                logger.Log(Map(model.Level), model.Message);
            }
            return Ok();
        }

        /// <summary>
        /// Maps the client's four levels onto the framework's: Info becomes Information and Warn
        /// becomes Warning. Any other number, such as 0 or 5, falls through to Trace.
        /// </summary>
        private LogLevel Map(LogEntryModel.LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogEntryModel.LogLevel.Debug:
                    return LogLevel.Debug;
                case LogEntryModel.LogLevel.Info:
                    return LogLevel.Information;
                case LogEntryModel.LogLevel.Warn:
                    return LogLevel.Warning;
                case LogEntryModel.LogLevel.Error:
                    return LogLevel.Error;
                default:
                    return LogLevel.Trace;
            }
        }
    }
}
