/*
 * Sends an avatar image to remote file storage over HTTP and returns the storage path taken from
 * the JSON reply. It first loads the uploader's profile, which travels with the request, then
 * creates a named "FilesStorageClient" client and posts the stream to "avatars". A 401 or 403
 * reply raises a plain Exception with its own message. Other failure codes raise the standard
 * HttpRequestException. The queue processor calls this once per queued item and treats a null
 * result as a failed upload.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TaskManager.Application;
using TaskManager.Infrastructure.Net.Http;
using static System.Threading.CancellationToken;

namespace TaskManager.Infrastructure.Avatars
{
    public class AvatarUploadService : IUploadAvatar
    {
        readonly IHttpClientFactory httpClientFactory;
        readonly IUserProfilesService _userProfiles;

        public AvatarUploadService(IHttpClientFactory httpClientFactory, IUserProfilesService userProfiles)
        {
            this.httpClientFactory = httpClientFactory;
            _userProfiles = userProfiles;
        }

        public Task<string> Upload(string uploaderUserId, Stream stream)
        {
            // Callers without a token get CancellationToken.None, so this upload cannot be
            // cancelled.
            return Upload(uploaderUserId, stream, None);
        }

        public async Task<string> Upload(string uploaderUserId, Stream stream,
            System.Threading.CancellationToken cancellationToken)
        {
            var profile = await _userProfiles.GetByUserIdAsync(uploaderUserId);

            // A new client is created and disposed on every call, so no client state carries
            // between uploads.
            using var httpClient = CreateHttpClient();

            // The content reads the stream from its current position; the crop service rewinds its
            // output to 0 before handing it over.
            using var avatarContent = new StreamContent(stream);

            using var response =
                await httpClient.PostAsync("avatars", avatarContent, profile, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Exception("Unauthorized exception while uploading avatar");
                }

                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new Exception("Forbidden exception while uploading avatar");
                }

                // Any other non-success code, such as 500, ends up here and throws.
                response.EnsureSuccessStatusCode();
            }

            var resultContent = await response.Content.ReadAsStringAsync();

            var json = JObject.Parse(resultContent);

            // If the reply has no "path" value under "avatar", the result is null and the caller
            // keeps the item queued.
            var avatarPath = json["avatar"]["path"]?.Value<string>();

            return avatarPath;
        }

        HttpClient CreateHttpClient()
        {
            var client = httpClientFactory.CreateClient("FilesStorageClient");
            return client;
        }
    }
}
