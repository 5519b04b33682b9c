// Stand-in for the central server's users routes: the public users catalog (the users this
// server has signed in), aliases, invitations, removal requests and API keys.
namespace CentralServer;

public static class UsersRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/users/byEmail", (string email, HttpContext context, UsersCatalog users) =>
            users.Caller(context) == null
                ? Results.Unauthorized()
                : Results.Json(users.All
                    .Where(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))
                    .Select(u => new
                    {
                        u.UserId, u.DisplayName, ShortName = u.DisplayName.Split(' ')[0], u.Email,
                        AvatarPath = (string?)null, AvatarVariant = (string?)null, IsVerified = true, u.Alias,
                    })));

        app.MapMethods("/users/verified", ["HEAD"], (string email, HttpContext context, UsersCatalog users) =>
            users.Caller(context) == null ? Results.Unauthorized()
            : users.ByEmail(email) != null ? Results.Ok() : Results.NotFound());

        app.MapGet("/users/aliases/available", (string alias, HttpContext context, UsersCatalog users) =>
            users.Caller(context) is not { } user
                ? Results.Unauthorized()
                : Results.Json(new { IsAvailable = !users.All.Any(u => u != user && string.Equals(u.Alias, alias, StringComparison.OrdinalIgnoreCase)) }));

        app.MapPut("/users/current/alias", async (HttpContext context, UsersCatalog users) =>
        {
            if (users.Caller(context) is not { } user)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var alias = body?.RootElement.Text("Alias");
            if (users.All.Any(u => u != user && alias != null && string.Equals(u.Alias, alias, StringComparison.OrdinalIgnoreCase)))
                return Results.Conflict();
            user.Alias = alias;
            return Results.Ok();
        });

        app.MapPut("/users/invitations", (string email, HttpContext context, UsersCatalog users, Records records) =>
        {
            if (users.Caller(context) is not { } user)
                return Results.Unauthorized();
            records.Add(user.UserId, "invitation", email);
            return Results.Ok();
        });

        app.MapPut("/users/removal/requests", (HttpContext context, UsersCatalog users, Records records) =>
        {
            if (users.Caller(context) is not { } user)
                return Results.Unauthorized();
            records.RemovalRequests[user.UserId] = DateTime.UtcNow;
            return Results.Ok();
        });

        app.MapPost("/api-keys", async (HttpContext context, UsersCatalog users, Records records) =>
        {
            if (users.Caller(context) is not { } user)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            return Results.Json(new { ApiKey = records.AddApiKey(user.UserId, body?.RootElement.Text("keyName") ?? "") });
        });
    }
}
