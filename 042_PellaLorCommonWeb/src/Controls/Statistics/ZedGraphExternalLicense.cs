/*
 * Supplies the third-party notice for the ZedGraph charting library through the IExternalLicense
 * interface, as a constant text property.
 */
namespace PellaLor.Common.Web.Controls.Statistics
{
  public struct ZedGraphExternalLicense : PellaLor.Common.Resources.IExternalLicense
  {
    public string LicenseText
    {
      get
      {
        return "This product uses ZedGraph|BR|ZedGraph is Copyright (c) 2004 Alex Sample and licensed under LGPL ; the source code is available here: http://download.example/download/enterprise/opensource/PellaLor.Common.OpenSource.zip";
      }
    }
  }
}
