using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Policy.PolicyAction.Forward.Internal
{
  public sealed class ForwardEmailPolicyAction: ForwardEmailPolicyActionBase
  {
    /// <summary>
    /// GUID of the internal variant. The forward dialog also reads it to register itself, so it
    /// must stay in step with that dialog.
    /// </summary>
    internal const string SW_MODULE_GUID = "{0183E98D-EC1D-4CD2-8DE6-F04537163176}";

    public ForwardEmailPolicyAction()
      : base(new ForwardEmailPolicyActionInformationProvider(MailDirectionEnum.Internal, SW_MODULE_GUID))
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
