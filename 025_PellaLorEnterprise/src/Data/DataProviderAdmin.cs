/*
 * Abstract web control that keeps the settings DataSet passed to its constructor and exposes it
 * through an overridable read-only property.
 */
namespace PellaLor.Enterprise.Data
{
 using System.Data;
 using System.Web.UI;
 using System.Web.UI.WebControls;
 using PellaLor.Enterprise.UserDirectory;

 public abstract class DataProviderAdmin : WebControl, INamingContainer
 {
  private DataSet mSettings = null;

  public DataProviderAdmin(DataSet pSettings)
  {
   mSettings = pSettings;
  }

  public virtual DataSet Settings
  {get {return mSettings;}}
 }
}
