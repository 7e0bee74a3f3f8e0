/*
 * Defines a class that holds one protected HtmlForm field and has an empty constructor.
 */
using System.Web.UI.HtmlControls;

namespace PellaLor.Exchange.Administration.Build
{
    public class GetTextResource
    {
        protected HtmlForm form1;

        public GetTextResource()
        {
        }
    }
}
