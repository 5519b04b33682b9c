/*
 * Adds a correlation header to an outgoing request unless one is already present, keeping any
 * existing value, and returns the same message so calls can be chained.
 */
using System.Net.Http;

namespace TaskManager.Extensions.Http
{
    public static class RequestMessageExtensions
    {
        public static HttpRequestMessage UseCorrelationToken(this HttpRequestMessage message, string token)
        {
            if (!message.Headers.Contains("X-PING-CORRELATIONID"))
            {
                message.Headers.Add("X-PING-CORRELATIONID", token);
            }
            return message;
        }
    }
}
