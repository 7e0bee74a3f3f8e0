using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Forward.Outbound
{
  public sealed class ForwardEmailPolicyAction: ForwardEmailPolicyActionBase
  {
    /// <summary>
    /// GUID of the outbound variant. The dialog also reads it to register itself.
    /// </summary>
    internal const string SW_MODULE_GUID = "{1E2B264B-D42E-4DE4-A001-798D4AAFAA7E}";

    public ForwardEmailPolicyAction()
      : base(new ForwardEmailPolicyActionInformationProvider(MailDirectionEnum.Outbound, SW_MODULE_GUID))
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
