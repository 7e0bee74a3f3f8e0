using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Prefix.Internal
{
  public sealed class PrefixSubjectPolicyAction: PrefixSubjectPolicyActionBase
  {
    /// <summary>
    /// GUID of the internal variant, also used to construct its information provider.
    /// </summary>
    internal const string SW_MODULE_GUID = "{432FB9B6-9129-4EDD-A267-9D702B1B400F}";

    public PrefixSubjectPolicyAction()
      : base(new PrefixSubjectPolicyActionInformationProvider(MailDirectionEnum.Internal, SW_MODULE_GUID))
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
