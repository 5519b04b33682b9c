/*
 * Adds HttpClient send helpers that attach a UserProfile to each outgoing HttpRequestMessage
 * through its Options bag, where message handlers can read it back with GetUserProfile. The POST,
 * PUT, GET and HEAD overloads turn string URIs into Uri values with CreateUri. Each builds the
 * message with CreateRequestMessage, copying the client's DefaultRequestVersion, and then calls
 * SendAsync. Overloads without a token pass CancellationToken.None.
 */
using TaskManager.Application;
using Uri = System.Uri;

namespace TaskManager.Infrastructure.Net.Http;

public static class HttpRequestUserProfileExtensions {
    /// <summary>
    /// Options entries are looked up by this key's name and type, so GetUserProfile only finds
    /// profiles stored through SetUserProfile.
    /// </summary>
    private static readonly HttpRequestOptionsKey<UserProfile> UserProfileKey = new("ping:user-profile");

    public static void SetUserProfile(this HttpRequestMessage request, UserProfile profile)
        => request.Options.Set(UserProfileKey, profile);

    /// <summary>
    /// Returns the default UserProfile value when no profile was set, as for a message sent through
    /// plain HttpClient calls instead of these helpers.
    /// </summary>
    public static UserProfile GetUserProfile(this HttpRequestMessage request) =>
        request.Options.TryGetValue(UserProfileKey, out var profile)
            ? profile
            : default;

    public static Task<HttpResponseMessage> PostAsync(this HttpClient client, string requestUri, HttpContent content,
        UserProfile user)
        => PostAsync(client, CreateUri(requestUri), content, user, CancellationToken.None);

    public static Task<HttpResponseMessage> PostAsync(this HttpClient client, string requestUri, HttpContent content,
        UserProfile user,
        CancellationToken cancellationToken)
        => PostAsync(client, CreateUri(requestUri), content, user, cancellationToken);

    public static Task<HttpResponseMessage> PostAsync(this HttpClient client, Uri requestUri, HttpContent content,
        UserProfile user,
        CancellationToken cancellationToken) {
        // The profile travels on this message, so every handler in the client's pipeline sees it
        // for this request only, without touching shared client state.
        var requestMessage = CreateRequestMessage(client.DefaultRequestVersion, HttpMethod.Post, requestUri);
        requestMessage.Content = content;
        requestMessage.SetUserProfile(user);

        return client.SendAsync(requestMessage, cancellationToken);
    }

    public static Task<HttpResponseMessage> PutAsync(this HttpClient client, string requestUri, HttpContent content,
        UserProfile user)
        => PutAsync(client, CreateUri(requestUri), content, user, CancellationToken.None);

    public static Task<HttpResponseMessage> PutAsync(this HttpClient client, string requestUri, HttpContent content,
        UserProfile user,
        CancellationToken cancellationToken)
        => PutAsync(client, CreateUri(requestUri), content, user, cancellationToken);

    public static Task<HttpResponseMessage> PutAsync(this HttpClient client, Uri requestUri, HttpContent content,
        UserProfile user,
        CancellationToken cancellationToken) {
        var requestMessage = CreateRequestMessage(client.DefaultRequestVersion, HttpMethod.Put, requestUri);
        requestMessage.Content = content;
        requestMessage.SetUserProfile(user);

        return client.SendAsync(requestMessage, cancellationToken);
    }

    public static Task<HttpResponseMessage> GetAsync(this HttpClient client, string requestUri, UserProfile user)
        => GetAsync(client, requestUri, user, CancellationToken.None);

    public static Task<HttpResponseMessage> GetAsync(this HttpClient client, string requestUri, UserProfile user,
        CancellationToken cancellationToken) {
        // GET has no Uri overload, so the string is converted here rather than in a delegating
        // overload.
        var requestMessage = CreateRequestMessage(client.DefaultRequestVersion, HttpMethod.Get, CreateUri(requestUri));
        requestMessage.SetUserProfile(user);

        return client.SendAsync(requestMessage, cancellationToken);
    }

    public static Task<HttpResponseMessage> HeadAsync(this HttpClient client, string requestUri, UserProfile user)
        => HeadAsync(client, CreateUri(requestUri), user, CancellationToken.None);

    public static Task<HttpResponseMessage> HeadAsync(this HttpClient client, Uri requestUri, UserProfile user,
        CancellationToken cancellationToken) {
        // HEAD carries no content; only the profile is attached.
        var requestMessage = CreateRequestMessage(client.DefaultRequestVersion, HttpMethod.Head, requestUri);
        requestMessage.SetUserProfile(user);

        return client.SendAsync(requestMessage, cancellationToken);
    }

    /// <summary>
    /// Setting Version from DefaultRequestVersion keeps these requests on the same HTTP version the
    /// client's own helpers would use.
    /// </summary>
    private static HttpRequestMessage CreateRequestMessage(Version requestVersion, HttpMethod method, Uri uri) =>
        new(method, uri) { Version = requestVersion, };

    /// <summary>
    /// Null or empty gives a null Uri, which leaves HttpClient to use its BaseAddress. A relative
    /// string such as "tasks/1" is resolved by HttpClient against BaseAddress.
    /// </summary>
    private static Uri CreateUri(string uri)
        => string.IsNullOrEmpty(uri) ? null : new Uri(uri, UriKind.RelativeOrAbsolute);
}
