// Stands in for the Name.am API: started with `dotnet run --project stubs/NameAmApi -- --urls https://127.0.0.1:PORT`.
await NameAmApi.NameAmApiServer.Build(args).RunAsync();
