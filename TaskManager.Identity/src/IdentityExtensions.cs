/*
 * Reads identity values from the claims of the request's user: a numeric id from the
 * name-identifier claim, a string user id, an external provider token and an impersonation flag.
 * The id and token overloads on HttpRequest first check that the context's user is authenticated.
 * They then cast its identity to ClaimsIdentity and delegate to the matching ClaimsIdentity
 * overload, which reads the first claim of the wanted type. Missing or unusable values fall back
 * to 0, "<unknown>" or null instead of throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using System.Security.Principal;

namespace TaskManager.Identity
{
    public static class IdentityExtensions
    {
        /// <summary>
        /// Gets the identity id for the current request.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static long GetIdentityId(this HttpRequest request)
        {
            var result = 0L;

            var user = request.HttpContext?.User;
            if (user != null && user.IsAuthenticated())
            {
                // If the identity is not a ClaimsIdentity, the as-cast gives null and the callee's
                // null-conditional lookup returns 0.
                result = (user.Identity as ClaimsIdentity).GetIdentityId();
            }

            return result;
        }

        /// <summary>
        /// Gets the identity id claim value from the provided claims identity.
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public static long GetIdentityId(this ClaimsIdentity identity)
        {
            // FindFirst takes only the first NameIdentifier claim, so any later duplicates are
            // ignored.
            var userId = identity?.FindFirst(ClaimTypes.NameIdentifier)?.Value;

            if (string.IsNullOrEmpty(userId))
            {
                return default;
            }

            // A value of "42" gives 42, but a non-numeric value or one outside long's range fails
            // TryParse and also gives 0, so 0 stands for both a missing and an unparseable id.
            if (!long.TryParse(userId, out var result))
            {
                return default;
            }

            return result;
        }

        /// <summary>
        /// Gets user's unique identifier for the current request.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string GetUserId(this HttpRequest request)
        {
            // The same placeholder is returned for anonymous requests and for authenticated ones
            // that lack the user id claim.
            var result = "<unknown>";

            var user = request.HttpContext?.User;
            if (user != null && user.IsAuthenticated())
            {
                result = (user.Identity as ClaimsIdentity).GetUserId();
            }

            return result;
        }

        public static string GetUserId(this ClaimsIdentity identity)
        {
            // Reads the custom user id claim, which is a different claim from the NameIdentifier
            // one read by GetIdentityId.
            var userId = identity?.FindFirst(TaskManagerClaims.UserId)?.Value;

            if (!string.IsNullOrEmpty(userId))
            {
                return userId;
            }

            return "<unknown>";
        }

        public static string GetUserId(this IIdentity identity)
        {
            // A null identity or one that is not claims-based fails this pattern test and gets the
            // placeholder.
            if (!(identity is ClaimsIdentity claimsIdentity))
            {
                return "<unknown>";
            }

            return claimsIdentity.GetUserId();
        }

        /// <summary>
        /// Gets the external provider token for the authenticated principal, if one exists.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string GetExternalToken(this HttpRequest request)
        {
            string result = null;

            var user = request.HttpContext?.User;
            if (user != null && user.IsAuthenticated())
            {
                result = (user.Identity as ClaimsIdentity).GetExternalToken();
            }

            return result;
        }

        /// <summary>
        /// Because this is private, callers reach the token only through the request overload,
        /// which adds the authentication check; an empty claim value becomes null.
        /// </summary>
        private static string GetExternalToken(this ClaimsIdentity identity)
        {
            var token = identity?.FindFirst(TaskManagerClaims.ExternalToken)?.Value;

            if (!string.IsNullOrEmpty(token))
            {
                return token;
            }

            return null;
        }

        private static bool IsAuthenticated(this IPrincipal principal)
        {
            return principal?.Identity?.IsAuthenticated ?? false;
        }

        public static bool IsUserImpersonated(this HttpRequest request)
        {
            // A null HttpContext short-circuits to false, and a null User still reaches the
            // principal overload, whose own null checks return false.
            return request.HttpContext?.User.IsUserImpersonated() ?? false;
        }

        public static bool IsUserImpersonated(this ClaimsPrincipal principal)
        {
            if (principal?.Identity?.IsAuthenticated ?? false)
            {
                // Only the presence of a claim of this type counts and its value is never
                // inspected; unauthenticated principals are never reported as impersonated.
                if (principal.HasClaim(c => c.Type == "impersonated:v2"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
