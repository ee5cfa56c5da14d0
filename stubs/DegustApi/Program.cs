// Stand-in for the backend API (REST + SignalR hub), written for RalriVan. Start it with
// dotnet run --project stubs/DegustApi -- --urls http://127.0.0.1:5000
using DegustApi;

await DegustApiApp.Create(args).RunAsync();
