/*
 * Stamps each outgoing HTTP request with a media-type parameter "v" carrying the API version given
 * by a subclass, then passes the request down the handler chain.
 */
using System.Net.Http.Headers;

namespace TaskManager.Extensions.ApiVersioning;

public abstract class SendSupportedApiVersionHttpMessageHandler : DelegatingHandler
{
    private readonly string _apiVersion;

    protected SendSupportedApiVersionHttpMessageHandler(string apiVersion)
    {
        _apiVersion = apiVersion;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // Requests whose body has a Content-Type carry the version there, and others carry it on
        // an Accept header.
        if (request.Content?.Headers.ContentType != null)
        {
            request.Content.Headers.ContentType.Parameters.Add(new NameValueHeaderValue("v", _apiVersion));
        }
        else
        {
            // Adds a JSON Accept entry when none exists, so there is a media type to attach to;
            // with several entries, only the first gets the parameter.
            if(request.Headers.Accept.Count == 0)
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            
            request.Headers.Accept.First().Parameters.Add(new NameValueHeaderValue("v", _apiVersion));
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
