using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Prefix.Outbound
{
  public sealed class PrefixSubjectPolicyAction: PrefixSubjectPolicyActionBase
  {
    /// <summary>
    /// GUID of the outbound variant, also used to construct its information provider.
    /// </summary>
    internal const string SW_MODULE_GUID = "{F3DA53E2-12BB-4D79-B243-3E8322852949}";

    public PrefixSubjectPolicyAction()
      : base(new PrefixSubjectPolicyActionInformationProvider(MailDirectionEnum.Outbound, SW_MODULE_GUID))
    {
    }

    /// <summary>
    /// Gets the runtime module guid.
    /// </summary>
    /// <returns>Returns a string that contain the run-time module guid.</returns>
    public override Guid ModuleGUID
    {
      get { return new Guid(SW_MODULE_GUID); }
    }
  }
}
