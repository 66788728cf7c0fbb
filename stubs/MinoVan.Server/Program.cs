// Stand-in replacement for the MinoVan backend: starts it where --urls says (e.g. --urls http://127.0.0.1:5080).
await MinoVan.Server.MinoVanServer.Build(args).RunAsync();
