/*
 * Catches exceptions from the rest of the pipeline, logs them and turns known kinds into HTTP
 * responses. InvalidPermissions becomes 403, and domain assertion failures become 400; both carry
 * an {"error": message} body. Problem exceptions become 400 with a camel-cased problem+json body,
 * stream version conflicts become 409 with the errors as JSON, and unsupported API versions become
 * 412 with no body. Any other exception is rethrown so outer handlers or the server deal with it,
 * and so is any exception raised after a non-seekable response has started. Time spent handling is
 * recorded through an event source.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing;
using TaskManager.Common.ApiVersioning;
using TaskManager.Extensions.Mvc.Problems;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;
using System.Diagnostics.Tracing;

namespace TaskManager.Infrastructure.Mvc.ErrorHandling
{
    public class ErrorHandlingMiddleware
    {
        private readonly RequestDelegate _next;
        private ILogger _log;

        public ErrorHandlingMiddleware(RequestDelegate next, ILoggerFactory logFactory)
        {
            _next = next;
            _log = logFactory.CreateLogger(typeof(ErrorHandlingMiddleware).Name);
        }

        public async Task Invoke(HttpContext context, IWebHostEnvironment env)
        {
            try
            {
                await _next(context);
            }
            catch (Exception ex)
            {
                var willBeHandled = false;
                using (ExceptionHandlerEventsSource.Instance.MeasureExecutionTime())
                {
                    willBeHandled = await HandleException(context, ex, _log);
                }

                // The bare throw keeps the original stack trace.
                if (!willBeHandled)
                    throw;
            }
        }

        private static async Task<bool> HandleException(HttpContext context, Exception exception, ILogger log)
        {
            // Logging comes before any decision, so rethrown exceptions are logged here as well.
            log.LogError(exception, exception.Message);

            //
            // Cannot write body if it has already started
            //

            if (!context.Features.Get<IHttpResponseBodyFeature>().Stream.CanSeek && context.Response.HasStarted)
            {
                // A seekable, buffered body can still be rewritten after the response has started;
                // otherwise returning false makes Invoke rethrow.
                log.LogDebug("Response has already started, cannot write error body");
                return false;
            }

            // Checked first so permission failures get 403 even if they also match a later check.
            if (exception is InvalidPermissions invalidPermission)
            {
                await HandleDomainExceptionResponse(context, invalidPermission, HttpStatusCode.Forbidden);
                return true;
            }

            if (exception is IDomainAssertionException)
            {
                await HandleDomainExceptionResponse(context, exception, HttpStatusCode.BadRequest);
                return true;
            }

            if (exception is ProblemException problemException)
            {
                // ClearResponse keeps headers that were already set, such as those added by
                // earlier middleware, while discarding the buffered body.
                ClearResponse(context);
                context.Response.StatusCode = (int) HttpStatusCode.BadRequest;
                // Set after ClearResponse so the restored headers do not overwrite it.
                context.Response.Headers["Content-Type"] = "application/problem+json; charset=UTF-8";

                var serializerConfig = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                await context.Response.WriteAsync(JsonConvert.SerializeObject(problemException.Problem, serializerConfig));

                return true;
            }

            if (exception is EventsStreamsVersionChanged streamsVersionChanged)
            {
                // Unlike ClearResponse, this also drops headers already set.
                context.Response.Clear();
                context.Response.StatusCode = (int) HttpStatusCode.Conflict;
                // Uses the first error's version, so Errors is expected to hold at least one
                // entry; First() throws on an empty list.
                context.Response.Headers["X-CES-PROVIDED-UNMUTATEDVERSION"] = streamsVersionChanged.Errors.First().ProvidedUnmutatedVersion.ToString();

                // No serializer settings are passed, so the camel-case resolver used for problems
                // does not apply here.
                await context.Response.WriteAsync(JsonConvert.SerializeObject(streamsVersionChanged.Errors));

                return true;
            }

            if (exception is UnsupportedApiVersion)
            {
                context.Response.Clear();
                // No body is written; the status alone signals the unsupported version.
                context.Response.StatusCode = (int)HttpStatusCode.PreconditionFailed;
                return true;
            }

            // False makes Invoke rethrow the exception.
            return false;
        }

        /// <summary>
        /// Works only when the body stream is seekable. It clears status, headers and buffered
        /// body, then puts the old headers back. With a non-seekable body it does nothing.
        /// </summary>
        private static void ClearResponse(HttpContext context)
        {
            if (context.Features.Get<IHttpResponseBodyFeature>().Stream?.CanSeek == true)
            {
                //
                // Copy all headers for new response
                //
                var headers = new HeaderDictionary(context.Response.Headers.Count);
                // Headers are copied first because Clear also empties the header collection.
                foreach (var header in context.Response.Headers)
                {
                    headers.Add(header.Key, header.Value);
                }

                //
                // Clear and replace headers
                //
                context.Response.Clear();
                foreach (var header in headers)
                {
                    // The indexer replaces rather than adds, so a header cannot appear twice.
                    context.Response.Headers[header.Key] = header.Value;
                }
            }
        }

        private static async Task HandleDomainExceptionResponse(HttpContext context, Exception exception, HttpStatusCode statusCode)
        {
            ClearResponse(context);
            // For example, a message "Name required" is written as {"error":"Name required"}.
            var resultJson = JsonConvert.SerializeObject(new {error = exception.Message});
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(resultJson);
        }
    }

    /// <summary>
    /// Timing event source used by Invoke around HandleException; SOURCE_NAME holds the same text
    /// as the EventSource Name.
    /// </summary>
    [EventSource(Name = "ping-exception-handling")]
    public sealed class ExceptionHandlerEventsSource : ExecutionTimeObserverEventsSource<Id<User>>
    {
        public const string SOURCE_NAME = "ping-exception-handling";

        public static readonly ExceptionHandlerEventsSource Instance = new ExceptionHandlerEventsSource();

    }
}
