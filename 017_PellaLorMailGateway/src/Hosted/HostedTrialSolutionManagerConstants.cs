/*
 * Holds a single string constant, COMMAND_WEBSITE_HMG_CLEARCACHE, for the code that issues that
 * command.
 */
namespace PellaLor.MailGateway.Hosted
{
    public static class HostedTrialSolutionManagerConstants
    {
        public const string COMMAND_WEBSITE_HMG_CLEARCACHE = "hmgtrialclearcache";
    }
}
