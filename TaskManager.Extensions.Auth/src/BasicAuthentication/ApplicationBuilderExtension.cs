/*
 * Adds the Basic authentication middleware to the request pipeline. The middleware is configured
 * either from a fixed username and password or from a delegate that fills a new options object,
 * and the first overload simply calls the second.
 */
using System;
using Microsoft.AspNetCore.Builder;

namespace TaskManager.Extensions.Auth.BasicAuthentication
{
    public static class ApplicationBuilderExtension
    {
        public static IApplicationBuilder UseBasicAuth(this IApplicationBuilder app, string userName, string password)
        {
            return app.UseBasicAuth(opts =>
            {
                opts.Username = userName;
                opts.Password = password;
            });
        }

        public static IApplicationBuilder UseBasicAuth(this IApplicationBuilder app, Action<BasicAuthenticationOptions> configureBasicAuth)
        {
            var options = new BasicAuthenticationOptions();

            configureBasicAuth.Invoke(options);

            // The delegate runs once, at registration, so every request is checked against this
            // single options instance.
            return app.UseMiddleware<BasicAuthenticationMiddleware>(options);
        }
    }
}
