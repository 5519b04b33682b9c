using System.Net;
using TaskManager.Application;
using TaskManager.Common.Avatars;
using TaskManager.Infrastructure.Avatars;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Local.Api.Infrastructure.Users;

public class AvatarsProxy : IAvatarsProxy
{
    private readonly IAvatarsLocalCacheStore _localCacheStore;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly TaskManager.Application.UserProfile _scopeUser;

    public AvatarsProxy(
        IAvatarsLocalCacheStore localCacheStore,
        IHttpClientFactory httpClientFactory,
        TaskManager.Application.UserProfile scopeUser)
    {
        _localCacheStore = localCacheStore;
        _httpClientFactory = httpClientFactory;
        _scopeUser = scopeUser;
    }

    public string RewriteUrl(string path)
    {
        if (string.IsNullOrEmpty(path)) return path;

        var uri = new UriBuilder
        {
            Scheme = "local",
            Host = "api",
            Path = path
        };

        return uri.Uri.ToString();
    }

    public async Task<Stream?> Get(string avatarFileName)
    {
        // try load from local cache
        var stream = _localCacheStore.OpenRead(avatarFileName);

        if (stream is not null) return stream;

        using (var fileStorageClient = CreateFileStorageClient())
        using (var response = await fileStorageClient.GetAsync($"avatars/{avatarFileName}", _scopeUser))
        {
            // Non-OK responses are not saved, so the cache is left as it was before the request.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // the avatar is not cached locally, so it is downloaded into the cache first and then opened from there
                await _localCacheStore.SaveAsync(await response.Content.ReadAsStreamAsync(), avatarFileName);
            }
        }

        // Reading back from the cache hands the caller a stream that does not depend on the HTTP
        // response, which is disposed when the using block ends.
        stream = _localCacheStore.OpenRead(avatarFileName);

        return stream;
    }

    private HttpClient CreateFileStorageClient() => _httpClientFactory.CreateClient("FilesStorageClient");
}
