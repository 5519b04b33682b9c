/*
 * A client-side handler that sends each request on and then checks the response's media type. A
 * problem+json body is read case-insensitively into ProblemDetails and thrown as ProblemException
 * in place of the response.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace TaskManager.Extensions.Mvc.Problems
{
    /// <summary>
    /// Turns a response whose body is a problem document ("application/problem+json") into a
    /// ProblemException; every other response is returned unchanged.
    /// </summary>
    public class HttpProblemsHttpMessageHandler : DelegatingHandler
    {
        private const string PROBLEM_MEDIA_TYPE = "application/problem+json";

        private static readonly JsonSerializerOptions SerializerOptions = new() { PropertyNameCaseInsensitive = true };

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            // Content with no type has a null media type and passes through. MediaType holds no
            // parameters, so "application/problem+json; charset=utf-8" still matches.
            if (!string.Equals(response.Content?.Headers.ContentType?.MediaType, PROBLEM_MEDIA_TYPE, StringComparison.OrdinalIgnoreCase))
                return response;

            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            // A body of JSON null becomes an empty ProblemDetails.
            var problem = JsonSerializer.Deserialize<ProblemDetails>(body, SerializerOptions) ?? new ProblemDetails();
            // A document without a status takes the HTTP code, e.g. a 404 response without
            // "status" gives Status 404.
            problem.Status ??= (int)response.StatusCode;
            // The caller never receives this response, so it is disposed here.
            response.Dispose();
            throw new ProblemException(problem);
        }
    }
}
