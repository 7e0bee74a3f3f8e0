/*
 * Builds the localized modal for viewing one quarantined email. It supplies a title, a footer with
 * unlock, delete, download and cancel buttons, and three localized strings merged into the
 * dialog's content template. The base dialog is keyed by "quarantinepagecontrolviewemail" and
 * calls these overrides with a language ID. All text comes from the quarantine and common resource
 * tables.
 */
using System;

using PellaLor.Common.Policy.PolicyAction.Quarantine;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Dialogs;

namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine.Dialog.ViewEmailDialog
{
  /// <summary>
  /// Http dialog that shows a quarantined email.
  /// </summary>
  public sealed class QuarantinePageControlViewEmailDialog<TREQUESTCONTEXT> :
    BaseDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="QuarantinePageControlViewEmailDialog"/> class.
    /// </summary>
    public QuarantinePageControlViewEmailDialog() :
      base("quarantinepagecontrolviewemail")
    { }

    /// <summary>
    /// Gets a value that indicates whether this handler requires authentication.
    /// </summary>
    /// <value></value>
    /// <returns>True if authentication is required; otherwise, false.</returns>
    public override bool RequiresAuthentication
    {
      get
      {
        // Only signed-in users may open this dialog.
        return true;
      }
    }

    /// <summary>
    /// Initializes the dialog footer template by language.
    /// </summary>
    protected override string InitializeFooterTemplate(int languageID)
    {
      // Delete, download and cancel carry Bootstrap's data-dismiss='modal', so clicking them
      // closes the modal. The unlock button lacks it, so the dialog stays open after it is
      // pressed. Each button label is looked up by resource ID for the given language.
      return
        "<div class='modal-footer'><button id='btnQuarantineEmailUnlock' type='button' class='btn btn-primary'>" +
        QuarantinePolicyActionTextResource.GetText(languageID, 33) +
        "</button><button id='btnQuarantineEmailDelete' type='button' class='btn btn-default site-btn-margin-left' data-dismiss='modal'>" +
        QuarantinePolicyActionTextResource.GetText(languageID, 34) +
        "</button><button id='btnQuarantineEmailDownload' type='button' class='btn btn-default site-btn-margin-left' data-dismiss='modal'>" +
        CommonPhrases.GetText(languageID, 465) +
        "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" +
        CommonPhrases.GetText(languageID, 1) +
        "</button></div>";
    }

    /// <summary>
    /// Implements the title static initialization methos.
    /// </summary>
    protected override string InitializeTitleTemplate(int languageID)
    {
      // The title is a single quarantine resource text, resolved per language.
      return QuarantinePolicyActionTextResource.GetText(languageID, 35);
    }

    protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
    {
	    // The content template must hold placeholders {0} to {2}, filled by quarantine texts 40,
	    // 41 and 42 in that order. Any literal brace in the template has to be doubled, or
	    // String.Format throws FormatException.
	    return String.Format
	    (
		    dialogTemplate,
        QuarantinePolicyActionTextResource.GetText(languageID, 40),
        QuarantinePolicyActionTextResource.GetText(languageID, 41),
        QuarantinePolicyActionTextResource.GetText(languageID, 42)
	    );
    }
  }
}
