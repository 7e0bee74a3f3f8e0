using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// The place in a master page where a page's <see cref="Content"/> of the same ID is laid by the <see cref="ContentContainer"/>.
    /// It names the controls in it on its own, so that the content, which bears its ID, does not clash with it.
    /// </summary>
    public sealed class Region : PlaceHolder, INamingContainer
    {
    }
}
