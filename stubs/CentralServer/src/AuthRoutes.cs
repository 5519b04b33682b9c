// Stand-in for the central server's sign-in (auth api, Apple and Google accounts): issues a token
// for the user each request names; there is no password database.
using System.Text.Json;

namespace CentralServer;

public static class AuthRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/connect/token", async (HttpRequest request, UsersCatalog users, Records records) =>
        {
            var form = await request.ReadFormAsync();
            string? Value(string key) => string.IsNullOrWhiteSpace(form[key]) ? null : form[key].ToString();

            UserAccount? user;
            // Any grant type other than the two named here falls to the default branch and signs
            // in whoever the form names, where an OAuth 2.0 token endpoint refuses a grant type it
            // does not support.
            switch (Value("grant_type"))
            {
                case "refresh_token":
                    user = users.FromToken(Value("refresh_token"), "refresh");
                    break;
                case "impersonate":
                    user = users.FromToken(Value("token"), "access") == null || Value("target_account_email") == null
                        ? null
                        : users.GetOrAdd(Value("target_account_email")!);
                    break;
                default:
                    var apiKey = Value("api_key");
                    var identity = Value("user_id") ?? Value("username") ?? Value("email") ?? Value("id_token")
                        ?? Value("access_token") ?? Value("code") ?? Value("magic_link_token");
                    user = apiKey != null
                        ? records.ApiKeyOwner(apiKey) is { } owner ? users.ById(owner) : null
                        : identity == null ? null : users.GetOrAdd(identity, Value("name"));
                    break;
            }

            if (user == null)
                return Results.BadRequest(new Dictionary<string, string> { ["error"] = "invalid_grant" });
            user.KnownLanguage ??= Value("known_language") ?? Value("knownLanguage");
            // A password sent with the form is only recorded as set and is never compared with
            // anything.
            if (Value("password") != null)
                user.HasPassword = true;
            var created = user.SignedIn;
            user.SignedIn = true;
            return Results.Json(users.AuthData(user, created));
        });

        app.MapPost("/accounts", async (HttpRequest request, UsersCatalog users) =>
            Register((await request.ReadJson())?.RootElement, users, withPassword: true));
        app.MapPost("/accounts/passwordless/register", async (HttpRequest request, UsersCatalog users) =>
            Register((await request.ReadJson())?.RootElement, users, withPassword: false));

        app.MapPut("/accounts/password/change", (HttpContext context, UsersCatalog users) =>
        {
            var user = users.Caller(context);
            if (user == null)
                return Results.Unauthorized();
            user.HasPassword = true;
            return Results.Ok();
        });
    }

    private static IResult Register(JsonElement? body, UsersCatalog users, bool withPassword)
    {
        var email = body?.Text("Email");
        if (string.IsNullOrWhiteSpace(email))
            return Results.BadRequest(new Dictionary<string, string> { ["error"] = "invalidEmail" });
        if (users.ByEmail(email) is { Registered: true })
            return Results.BadRequest(new Dictionary<string, string> { ["error"] = "emailTaken" });

        var user = users.GetOrAdd(email, body?.Text("DisplayName"));
        user.Registered = true;
        user.HasPassword = withPassword;
        user.KnownLanguage = body?.Text("KnownLanguage");
        return Results.Json(users.AuthData(user, created: false));
    }
}
