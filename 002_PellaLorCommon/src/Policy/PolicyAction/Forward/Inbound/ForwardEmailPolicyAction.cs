using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Forward.Inbound
{
  public sealed class ForwardEmailPolicyAction: ForwardEmailPolicyActionBase
  {
    /// <summary>
    /// GUID of the inbound variant. The dialog also reads it to register itself.
    /// </summary>
    internal const string SW_MODULE_GUID = "{07E897A8-4B5B-43b7-B6FB-E1069D1BEF65}";

    public ForwardEmailPolicyAction()
      : base(new ForwardEmailPolicyActionInformationProvider(MailDirectionEnum.Inbound, SW_MODULE_GUID))
    {
    }

    /// <summary>
    /// Gets the runtime module guid.
    /// </summary>
    /// <returns>Returns a string that contain the run-time module guid.</returns>
    public override Guid ModuleGUID
    {
      // A new Guid is parsed from the constant on every read.
      get { return new Guid(SW_MODULE_GUID); }
    }
  }
}
