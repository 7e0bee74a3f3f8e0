// The test project starts the web server engine (internal) as the service does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLor.Tests")]
