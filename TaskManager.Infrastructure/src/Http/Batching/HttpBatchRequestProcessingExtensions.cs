/*
 * Middleware that unpacks a batch of HTTP calls posted as one request and runs each through the
 * downstream pipeline in order. For each entry, ExecuteAsync builds a request from the entry and
 * the outer request, gives it its own response buffer and DI scope, calls the next delegate and
 * captures status, headers and body text. The outer handler then writes every result as one JSON
 * array. Anything that is not a POST to the path, compared ignoring case, passes straight through.
 */
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;

namespace TaskManager.Infrastructure.Http.Batching;

/// <summary>
/// Serves POST on the given path: the body is a JSON array of requests
/// (<c>{"method", "url", "headers", "body"}</c>), run one after another through the rest of the
/// pipeline with the batch request's own headers (authentication included) under their own, and
/// answered with a JSON array of <c>{"status", "headers", "body"}</c> in the same order.
/// </summary>
public static class HttpBatchRequestProcessingExtensions
{
    /// <summary>
    /// Web defaults bind "method" to Method when reading and write "status", "headers" and "body"
    /// in camel case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static IApplicationBuilder UseHttpBatchRequestProcessing(this IApplicationBuilder app, string path)
    {
        return app.Use(next => async context =>
        {
            if (!HttpMethods.IsPost(context.Request.Method)
                || !context.Request.Path.Equals(path, StringComparison.OrdinalIgnoreCase))
            {
                await next(context);
                return;
            }

            // A JSON null body yields an empty batch, answered with "[]".
            var requests = await JsonSerializer.DeserializeAsync<List<BatchRequest>>(
                context.Request.Body, JsonOptions, context.RequestAborted) ?? [];

            var responses = new List<BatchResponse>();
            // Entries run one at a time; an exception from one ends the loop, and no array is
            // written.
            foreach (var request in requests)
            {
                responses.Add(await ExecuteAsync(next, context, request));
            }

            context.Response.ContentType = "application/json";
            await JsonSerializer.SerializeAsync(context.Response.Body, responses, JsonOptions, context.RequestAborted);
        });
    }

    private static async Task<BatchResponse> ExecuteAsync(RequestDelegate next, HttpContext batchContext, BatchRequest request)
    {
        // An empty url becomes "/". "/items?x=1" splits at its first '?' into Path "/items" and
        // QueryString "?x=1".
        var url = string.IsNullOrEmpty(request.Url) ? "/" : request.Url;
        var queryStart = url.IndexOf('?');
        var body = Encoding.UTF8.GetBytes(request.Body ?? string.Empty);

        var requestFeature = new HttpRequestFeature
        {
            Method = string.IsNullOrEmpty(request.Method) ? HttpMethods.Get : request.Method.ToUpperInvariant(),
            Protocol = batchContext.Request.Protocol,
            Scheme = batchContext.Request.Scheme,
            PathBase = batchContext.Request.PathBase,
            Path = queryStart < 0 ? url : url[..queryStart],
            QueryString = queryStart < 0 ? string.Empty : url[queryStart..],
            Body = new MemoryStream(body),
        };

        // Outer headers, authentication included, are copied first, skipping the two that describe
        // the batch body; entry headers then override them by name.
        foreach (var header in batchContext.Request.Headers)
        {
            if (header.Key is "Content-Length" or "Content-Type")
            {
                continue;
            }

            requestFeature.Headers[header.Key] = header.Value;
        }

        foreach (var header in request.Headers ?? [])
        {
            requestFeature.Headers[header.Key] = header.Value;
        }

        // Only a non-empty body sets Content-Length, e.g. "{}" gives 2. Without an entry
        // Content-Type, the body is sent as application/json.
        if (body.Length > 0)
        {
            requestFeature.Headers.ContentLength = body.Length;
            if (!requestFeature.Headers.ContainsKey("Content-Type"))
            {
                requestFeature.Headers.ContentType = "application/json";
            }
        }

        using var responseBody = new MemoryStream();
        var features = new FeatureCollection();
        features.Set<IHttpRequestFeature>(requestFeature);
        features.Set<IHttpResponseFeature>(new HttpResponseFeature());
        features.Set<IHttpResponseBodyFeature>(new StreamResponseBodyFeature(responseBody));
        // Entries share the batch's abort token, so cancelling the outer request cancels the
        // running entry.
        features.Set<IHttpRequestLifetimeFeature>(new HttpRequestLifetimeFeature { RequestAborted = batchContext.RequestAborted });
        var connection = batchContext.Features.Get<IHttpConnectionFeature>();
        if (connection is not null)
        {
            features.Set(connection);
        }

        // Each entry gets its own DI scope, so no scoped service is shared between entries. The
        // scope is disposed after the response below is built.
        await using var scope = batchContext.RequestServices.GetRequiredService<IServiceScopeFactory>().CreateAsyncScope();
        var context = new DefaultHttpContext(features) { RequestServices = scope.ServiceProvider };

        await next(context);

        // StringValues.ToString joins multi-valued headers with commas, and the body is decoded as
        // UTF-8 whatever its content type.
        return new BatchResponse(
            context.Response.StatusCode,
            context.Response.Headers.ToDictionary(x => x.Key, x => x.Value.ToString()),
            Encoding.UTF8.GetString(responseBody.ToArray()));
    }

    private sealed record BatchRequest(string? Method, string? Url, Dictionary<string, string>? Headers, string? Body);

    private sealed record BatchResponse(int Status, Dictionary<string, string> Headers, string Body);
}
