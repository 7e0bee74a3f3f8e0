using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Prefix.Inbound
{
  public sealed class PrefixSubjectPolicyAction: PrefixSubjectPolicyActionBase
  {
    /// <summary>
    /// GUID of the inbound variant, also used to construct its information provider.
    /// </summary>
    internal const string SW_MODULE_GUID = "{A70E1938-CF1C-4d67-A47E-55FFFF8EFF8C}";

    public PrefixSubjectPolicyAction()
      : base(new PrefixSubjectPolicyActionInformationProvider(MailDirectionEnum.Inbound, SW_MODULE_GUID))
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
