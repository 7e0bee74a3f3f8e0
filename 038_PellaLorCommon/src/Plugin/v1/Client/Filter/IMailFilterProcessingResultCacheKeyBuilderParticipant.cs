/*
 * Lets an object add its own member values to a processing result cache key builder.
 */
namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    public interface IMailFilterProcessingResultCacheKeyBuilderParticipant
    {
        void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder);
    }
}
