/*
 * Renders each bound item of a repeater as raw HTML. OnInit installs a private template that puts
 * one literal into every repeater item. When that literal data-binds, its handler climbs to the
 * owning RepeaterItem, reads the item's data object as an IRssItem and uses that item's
 * GetHtmlOutput as the literal's text.
 */
using System.Web.UI.WebControls;
using PellaLor.Common.Net.Rss;
using System.Web.UI;

namespace PellaLor.Common.Web.Controls.Data
{
    public sealed class RepeaterLatestNews : System.Web.UI.WebControls.Repeater
    {
        public RepeaterLatestNews()
        {
        }

        protected override void OnInit(System.EventArgs e)
        {
            // Replaces any template given in markup, so every item gets this single literal.
            this.ItemTemplate = new TemplateRepeaterLatestNews();
            base.OnInit(e);
        }

        private sealed class TemplateRepeaterLatestNews: ITemplate
        {
            public TemplateRepeaterLatestNews()
            {
            }
            
            public void InstantiateIn(System.Web.UI.Control container)
            {
                var lblRssItem = new System.Web.UI.LiteralControl();
                lblRssItem.DataBinding += lblRssItem_DataBinding;
                container.Controls.Add(lblRssItem);
            }

            static void lblRssItem_DataBinding(object sender, System.EventArgs e)
            {
                var lblRssItem = sender as System.Web.UI.LiteralControl;
                var container = lblRssItem.NamingContainer as RepeaterItem;
                // The bound data source must yield IRssItem objects; any other item type becomes
                // null here.
                var rssItem = container.DataItem as IRssItem;
                lblRssItem.Text = rssItem.GetHtmlOutput();
            }
        }
    }
}
