using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// The place in a master page where a page's <see cref="Content"/> of the same ID is laid by the <see cref="ContentContainer"/>.
    /// </summary>
    public sealed class Region : PlaceHolder
    {
    }
}
