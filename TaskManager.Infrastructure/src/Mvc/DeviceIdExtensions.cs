/*
 * Reads the client device id for a request: the header named by DeviceIdHeaderName wins, then the
 * deviceId query value, and DeviceId.Unknown is returned when neither is present.
 */
using Microsoft.AspNetCore.Http;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Mvc;

public static class DeviceIdExtensions {
    public const string DeviceIdHeaderName = "X-Ping-Device-Id";

    public static DeviceId GetDeviceId(this HttpContext context) =>
        context.Request.GetDeviceId();

    public static DeviceId GetDeviceId(this HttpRequest request) {
        if (request.Headers.TryGetValue(DeviceIdHeaderName, out var heads)) {
            // Repeated values are joined with commas, so two headers "a" and "b" give the single
            // id "a,b".
            return new DeviceId(string.Join(",", heads.ToArray()));
        }

        if (request.Query.TryGetValue("deviceId", out var query)) {
            return new DeviceId(string.Join(",", query.ToArray()));
        }

        return DeviceId.Unknown;
    }
}
