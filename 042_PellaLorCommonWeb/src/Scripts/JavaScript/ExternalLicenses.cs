using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.JavaScript
{
  /// <summary>
  /// This structure represents the external license for the jquery clue tip background.
  /// </summary>
  public struct JQueryPluginClueTipExternalLicense : IExternalLicense
  {
    /// <see cref="PellaLor.Common.Resources.IExternalLicense.LicenseText"/>
    public string LicenseText
    {
      // The "|BR|" marker inside the text splits the license into lines, so it must be kept when
      // the wording changes.
      get
      {
        return "This product uses jQuery.clueTip|BR|jQuery.clueTip is Copyright (c) 2007 Sam Sample and licensed under MIT";
      }
    }
  }

  /// <summary>
  /// This structure represents the external license for the jquery scroll to.
  /// </summary>
  public struct JQueryPluginScrollToExternalLicense : IExternalLicense
  {
    /// <see cref="PellaLor.Common.Resources.IExternalLicense.LicenseText"/>
    public string LicenseText
    {
      // The "|BR|" marker splits the text into lines in the same way as the clueTip license.
      get
      {
        return "This product uses jQuery.scrollTo|BR|jQuery.scrollTo is Copyright (c) 2007-2008 Alex Example and licensed under MIT";
      }
    }
  }
}
