/*
 * Stands in for the remote TV database's v4 web API: starts the stand-in on Kestrel, e.g.
 * dotnet run --project stubs/TvdbApi -- --urls http://127.0.0.1:5099
 */
TvdbApi.TvdbApiServer.Build(args).Run();
