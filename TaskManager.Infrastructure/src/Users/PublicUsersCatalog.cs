/*
 * Client for the remote users API. Each method creates a named HttpClient, sends one request on
 * behalf of the scope's user profile, and maps the response status. In every method that checks
 * status explicitly, HTTP 412 PreconditionFailed becomes UnsupportedApiVersion. Query values are
 * escaped with Uri.EscapeDataString, so "a+b@x" becomes "a%2Bb%40x".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common.ApiVersioning;
using TaskManager.Infrastructure.Http;
using TaskManager.Infrastructure.Net.Http;
using TaskManager.Infrastructure.Users.Exceptions;
using TaskManager.ReadModel.Users;

namespace TaskManager.Infrastructure.Users {
    public class PublicUsersCatalog : IPublicUsersCatalog {
        private readonly UserProfile			 _scopeUser;
        private readonly IHttpClientFactory      _httpClientFactory;

        public PublicUsersCatalog(UserProfile scopeUser, IHttpClientFactory httpClientFactory) {
            _scopeUser          = scopeUser;
            _httpClientFactory  = httpClientFactory;
        }

        /// <summary>
        /// Sends a POST with an empty body. Any status other than 200 or 412 yields an empty
        /// sequence instead of an error.
        /// </summary>
        public async Task<IEnumerable<UserData>> GetByEmail(string email) {
            string uri = "users/byEmail?email=" + Uri.EscapeDataString(email);

            // Disposing a factory-created client does not dispose the factory's pooled handlers,
            // so each call can create and dispose its own client.
            using var httpClient = CreateHttpClient();
            using var response   = await httpClient.PostAsync(uri, new StringContent(""), _scopeUser);

            if (response.StatusCode == HttpStatusCode.PreconditionFailed)
                throw new UnsupportedApiVersion();

            if (response.StatusCode != HttpStatusCode.OK)
                return Enumerable.Empty<UserData>();

            string content = response.Content.ReadAsStringAsync().Result;

            // Returns null if the response body is the JSON literal null.
            return JsonConvert.DeserializeObject<IEnumerable<UserData>>(content);
        }

        /// <summary>
        /// Uses HEAD, so only the status matters. 200 returns true and 404 returns false. 412 and
        /// any other status throw, so callers never get false for a server error.
        /// </summary>
        public async Task<bool> VerifiedAccountExistWithEmail(string email) {
            string uri = "users/verified?email=" + Uri.EscapeDataString(email);

            using var httpClient = CreateHttpClient();
            using var response   = await httpClient.HeadAsync(uri, _scopeUser);

            switch (response.StatusCode) {
                case HttpStatusCode.OK: 
                    return true;
                case HttpStatusCode.NotFound:
                    return false;
                case HttpStatusCode.PreconditionFailed:
                    throw new UnsupportedApiVersion();
                default:
                    throw new CannotCheckIfUserWithEmailExists(email, response.StatusCode.ToString());
            }
        }

        public async Task<AliasAvailability> CheckIsAliasAvailable(string alias, CancellationToken cancellationToken) {
            string uri = "users/aliases/available?alias=" + Uri.EscapeDataString(alias);

            using var httpClient = CreateHttpClient();
            using var response = await httpClient.GetAsync(uri, _scopeUser, cancellationToken);

            // Any non-2xx status, including 412, throws HttpRequestException here instead of being
            // mapped.
            response.EnsureSuccessStatusCode();

            string content = await response.Content.ReadAsStringAsync(cancellationToken);

            return JsonConvert.DeserializeObject<AliasAvailability>(content);
        }

        public async Task SetCurrentUserAlias(string alias) {
            string uri = "users/current/alias";

            using var httpClient = CreateHttpClient();
            // Serializes to a body of the form {"Alias": value}. Non-2xx responses throw on the
            // line below.
            var content          = new JsonContent(new { Alias = alias });
            using var response   = await httpClient.PutAsync(uri, content, _scopeUser);

            response.EnsureSuccessStatusCode();
        }

        private HttpClient CreateHttpClient() =>
            _httpClientFactory.CreateClient(PublicUsersCatalogHttpClient.NAME);
    }
}
