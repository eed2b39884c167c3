// Stands in for the app's remote services; start: dotnet run --project stubs/VaultServer -- --urls http://127.0.0.1:5080
VaultServer.Server.Create(args).Run();
