/*
 * Base for the connector's administration controls: holds the shared Pop3ConnectorAdministration
 * and requires each subclass to switch its controls for administration.
 */
using System.Web.UI;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
{
  public abstract class Pop3ConnectorPlaceHolder : System.Web.UI.Control
  {
    private Pop3ConnectorAdministration _pop3Admin;
		
    public Pop3ConnectorAdministration Pop3Admin
    {
      set { _pop3Admin = value; }
      get { return _pop3Admin; }
    }

    internal abstract void SetControlAdministrationStatus(bool adminAllowed);
	}
}
