using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// The place in a master page where a page's <see cref="Content"/> of the same ID is laid by the <see cref="ContentContainer"/>.
    /// It is the naming container of the content's controls (the master page holds it and the content under one ID, and the
    /// pages find their controls in it: the enterprise web controls' ASPNetHelper.GetControlOnPage).
    /// </summary>
    public sealed class Region : PlaceHolder, INamingContainer
    {
    }
}
