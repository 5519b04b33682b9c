/*
 * Picks the HTTP log sink address from the host environment: production is checked first, then
 * alpha, and any other environment falls back to a local address.
 */
using Microsoft.Extensions.Hosting;
using TaskManager.Extensions.Hosting;

namespace TaskManager.Local.Api.Infrastructure.Serilog;

public static class HttpLogsSinkConfiguration
{
    public static string GetAddressByEnvironment(IHostEnvironment hostEnvironment)
    {
        if (hostEnvironment.IsProduction())
            return "https://logs.vendor.example";

        if (hostEnvironment.IsAlpha())
            return "https://alpha-logs.vendor.example";

        return "http://localhost:8090";
    }
}
