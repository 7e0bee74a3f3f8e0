/*
 * Builds the Forward action's configuration dialog: it registers for the Inbound, Internal and
 * Outbound forward modules and fills the dialog's title, client-side message and template
 * placeholders from ForwardEmailTextResource. The description header and body come from its
 * sentinel IDs, which split one administration text.
 */
using System;
using System.Collections.Specialized;
using System.Web;

using PellaLor.Common.Data;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.PolicyAction.Forward;

namespace PellaLor.Common.Web.Plugins.PolicyActions.Forward.Web
{
  #region class ForwardPolicyActionDialog

  /// <summary>
  /// A web content provider that provides the configuration dialog for the forward policy action.
  /// </summary>
  public sealed class ForwardPolicyActionDialog<TREQUESTCONTEXT>: PolicyActionConfigurationDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
  {
    public ForwardPolicyActionDialog()
      : base("forward")
    {
    }

    public override Guid[] ModuleGuids
    {
      // Reuses the three direction-specific module GUID constants, so this one dialog serves all
      // forward variants.
      get { return new Guid[] { new Guid(PellaLor.Common.Policy.PolicyAction.Forward.Inbound.ForwardEmailPolicyAction.SW_MODULE_GUID), new Guid(PellaLor.Common.Policy.PolicyAction.Forward.Internal.ForwardEmailPolicyAction.SW_MODULE_GUID), new Guid(PellaLor.Common.Policy.PolicyAction.Forward.Outbound.ForwardEmailPolicyAction.SW_MODULE_GUID) }; }
    }

    protected override NameValueCollection InitializeI18(int languageID)
    {
      NameValueCollection languageItems = new NameValueCollection();

      // Only the invalid-address message is handed over, under the key "invalidemailaddress".
      languageItems["invalidemailaddress"] = ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDInvalidEmailAddress);

      return languageItems;
    }

    protected override string InitializeTitleTemplate(int languageID)
    {
      return ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDModuleFullName);
    }

    protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
    {
      // The arguments fill placeholders {0} to {4} in this order: CommonPhrases text 37,
      // description header, description body, address label and address prompt. Reordering them
      // moves texts to other slots, and a template using {5} or above throws FormatException.
      return
        String.Format
          (
            dialogTemplate
            , CommonPhrases.GetText(languageID, 37)
            , ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDDescriptionHeader)
            , ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDDescription)
            , ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDEmailAddress)
            , ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDEnterAnEmailAddressToForwardTo)
          );
    }
  }
  #endregion
}
