// Stand-in for the central server: builds the host with the routes and SignalR hubs that the
// local API's clients call, listening on 127.0.0.1.
namespace CentralServer;

public static class CentralServerApp
{
    public const string DefaultUrl = "http://127.0.0.1:5100";

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);

        // Property names are written as declared: the clients read PascalCase DTOs with Newtonsoft
        // and a few camelCase names with case-sensitive readers.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(new FilesStore(builder.Configuration["storage_path"]
            ?? Path.Combine(Path.GetTempPath(), "TaskManagerCentralServer")));
        builder.Services.AddSingleton<UsersCatalog>();
        builder.Services.AddSingleton<EventStreamsStore>();
        builder.Services.AddSingleton<Records>();
        builder.Services.AddHostedService<HeartbeatPulse>();

        var app = builder.Build();
        app.MapHub<EventsStreamsHub>("/notifications/eventsStreams");
        app.MapHub<HeartbeatHub>("/server/heartbeat");
        EventStreamsRoutes.Map(app);
        AuthRoutes.Map(app);
        UsersRoutes.Map(app);
        FilesRoutes.Map(app);
        AiRoutes.Map(app);
        ReportsRoutes.Map(app);
        return app;
    }
}
