/*
 * Reads client app details from custom request headers: the two version headers are parsed into
 * Version objects, and the platform is returned as raw text.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace TaskManager.Infrastructure.Mvc.ClientInfo
{
    public static class HttpRequestExtensions
    {
        public static ClientAppVersions GetClientAppVersion(this HttpRequest request)
        {
            Version bundleVersion = null;
            Version nativeVersion = null;

            var bundleVersionHeader = request.Headers["X-Ping-Version"].FirstOrDefault();
            // Only the first header value is used. Version.Parse throws on text it cannot read,
            // such as "1" (major.minor is the minimum), so a malformed header fails the request
            // instead of being ignored.
            if (bundleVersionHeader != null)
                bundleVersion = Version.Parse(bundleVersionHeader);

            var nativeVersionHeader = request.Headers["X-Ping-Native-Version"].FirstOrDefault();
            if (nativeVersionHeader != null)
                nativeVersion = Version.Parse(nativeVersionHeader);

            return new ClientAppVersions
            {
                BundleVersion = bundleVersion,
                NativeVersion = nativeVersion
            };
        }

        public static string GetClientPlatform(this HttpRequest request)
        {
            // Null when the header is absent.
            return request.Headers["X-Ping-Platform"].FirstOrDefault();
        }
    }
}
