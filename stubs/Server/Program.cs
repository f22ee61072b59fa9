// The stand-in for the company backend that lk calls (see README): `dotnet run --project stubs/Server`.
using lk.Server;

var app = ServerApp.Create(args);
app.Run();
