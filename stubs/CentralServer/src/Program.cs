// Stand-in for the central server that the local API and the logs collector talk to.
// Start: dotnet run --project stubs/CentralServer -- --urls http://127.0.0.1:5100
using CentralServer;

CentralServerApp.Create(args).Run();
