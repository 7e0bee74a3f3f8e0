/*
 * Requires a web service to expose a name and a description.
 */
namespace PellaLor.Common.Web.Controls.WebServices
{
  public interface IWebService
  {
	 string Name { get; }

	 string Description { get; }
  }
}
