namespace PellaLor.Common.Web.Controls
{
  /// <summary>Deliever all the needed license information for this control. If you include this control you must include this license.</summary>
  public struct JQueryCheckboxTreeLicense : PellaLor.Common.Resources.IExternalLicense
  {
    /// <summary>
    /// The |BR| token separates the lines of the text.
    /// </summary>
    public string LicenseText
    {
      get { return @"This product uses jQuery Checkbox Tree|BR|" +
                   @"jQuery Checkbox Tree is Copyright (c) Jane Roe and licensed under MIT"; }
    }
  }
}
