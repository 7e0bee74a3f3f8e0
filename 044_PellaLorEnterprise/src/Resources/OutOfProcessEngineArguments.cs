/*
 * Defines argument strings for an out-of-process engine: two bare command words and two
 * slash-prefixed switches; the Update constant's value is RunUpdate.
 */
namespace PellaLor.Enterprise.Resources
{
    public static class OutOfProcessEngineArguments
    {
        public const string RestartPellaLorService = "RestartPellaLorService";

        public const string Update = "RunUpdate";

        public const string Log = "/log";

        public const string ServicesToRestart = "/servicesToRestart";
    }
}
