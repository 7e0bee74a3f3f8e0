using System;

using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;


namespace PellaLor.Exchange.Policy.Filter.Greylisting.Inbound
{
  /// <summary>
  /// Greylisting filter class - receives events and mail processing. This is inbound implementation
  /// </summary>
  public sealed class GreylistingFilter : GreylistingFilterBase
  {
    /// <summary>
    /// Guid of the module
    /// </summary>
    internal const string SW_MODULE_GUID = "{F76C0803-E248-4EBF-B6BC-D0BB82A28635}";

    /// <summary>
    /// 
    /// </summary>
    public GreylistingFilter()
      : base(_informationProvider)
    {
    }

    /// <summary>
    /// 
    /// </summary>
    public override Guid ModuleGUID
    {
      // Returns the inbound module's own GUID, so settings and results are keyed to this direction
      // rather than to any other filter built on the same base.
      get
      {
        return (MODULE_GUID);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="policyGuid"></param>
    /// <param name="mailTo"></param>
    /// <param name="senderData"></param>
    /// <returns></returns>
    internal static GreyListingResultEnum ShouldGreylistInternal(Guid policyGuid, string mailTo, MailFilterSenderData senderData)
    {
      // Supplies this module's GUID to the shared check, so callers only pass the policy,
      // recipient and sender data.
      return (ShouldGreylistInternal(policyGuid, MODULE_GUID, mailTo, senderData));
    }

    #region fields
    /// <summary>
    /// 
    /// </summary>
    private static readonly GreylistingFilterInformationProvider _informationProvider = new GreylistingFilterInformationProvider(MailDirectionEnum.INBOUND);
    /// <summary>
    /// 
    /// </summary>
    internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
    #endregion
  }
}
