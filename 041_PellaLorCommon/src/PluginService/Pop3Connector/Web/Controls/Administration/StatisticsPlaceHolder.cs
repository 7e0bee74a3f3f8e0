/*
 * Builds an administration panel that shows the statistics chart as a centered image and makes
 * sure the data that chart is drawn from is in the ASP.NET cache. The image URL points at the
 * graph image handler, which reads the same cache key to draw its picture. BindData should run in
 * the request that renders the panel, because the handler sends no image body when the cache holds
 * no statistics. Statistics come from the plugin's "GetStatistics" call and are kept with a
 * five-minute sliding expiration.
 */
using System;
using System.Data;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Caching;

using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.PluginService.Pop3Connector.Data;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
{
    /// <summary>
    /// Control class for the statistics interface
    /// </summary>
    internal sealed class StatisticsPlaceHolder : Pop3ConnectorPlaceHolder
    {
        /// <summary>
        /// Created in CreateChildControls, so it is null until child controls exist.
        /// </summary>
        private Image _imgGraph = null;

        public StatisticsPlaceHolder() : base()
        {
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _imgGraph = new Image();
            _imgGraph.ID = "_imgGraph";
            _imgGraph.BorderWidth = new Unit(0, UnitType.Pixel);
            // Width and height are the chart's own pixel size, so the browser shows the image
            // unscaled.
            _imgGraph.Width = new Unit(Convert.ToDouble(Pop3GraphImageStreamer.IMAGE_WIDTH), UnitType.Pixel);
            _imgGraph.Height = new Unit(Convert.ToDouble(Pop3GraphImageStreamer.IMAGE_HEIGHT), UnitType.Pixel);
            // The handler reads the usergroup ID from this query string to build its ETag and pick
            // the language.
            _imgGraph.ImageUrl =
                DynamicHttpHandlerFactory.BuildHandlerUrl(typeof(Pop3GraphImageStreamer)) +
                "&languageID=" + Pop3Admin.LanguageID +
                "&usergroupID=" + Pop3Admin.UsergroupID;

            this.Controls.Add(new LiteralControl(""
                                                 + "<center>"
                                                 ));
            this.Controls.Add(_imgGraph);
            this.Controls.Add(new LiteralControl(""
                                                 + "</center>"
                                                 ));
            ChildControlsCreated = true;
        }

        internal void BindData()
        {
            // Ensures the image control exists before data binding, whichever order the page calls
            // things in.
            EnsureChildControls();

            DataBindStatistics();
        }

        private void DataBindStatistics()
        {
            // The cache entry is shared with Pop3GraphImageStreamer, so a copy stored by an
            // earlier request is reused and the plugin is not called again.
            StatisticsData stats = HttpContext.Current.Cache[Pop3GraphImageStreamer.CACHE_KEY] as StatisticsData;
            if (stats == null)
            {
                // A null result leaves the cache empty, and the image request then gets an empty
                // response.
                object statistics = Pop3Admin.PluginMethodInvocation("GetStatistics", false);
                if (statistics != null)
                {
                    stats = new StatisticsData();
                    // Only the first table of the returned DataSet is read, and each row is
                    // imported into the typed statistics table.
                    foreach (DataRow row in ((DataSet)statistics).Tables[0].Rows)
                    {
                        stats.Statistics.ImportRow(row);
                    }

                    // Cache.Add does not replace an entry that another request stored in the
                    // meantime; the entry stays while it is read at least once every five minutes.
                    HttpContext.Current.Cache.Add(Pop3GraphImageStreamer.CACHE_KEY, stats, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 5, 0), CacheItemPriority.Normal, null);
                }
            }
        }

        /// <summary>
        /// Does nothing, so administration rights do not change this panel.
        /// </summary>
        internal override void SetControlAdministrationStatus(bool adminAllowed)
        {
        }
    } // StatisticsPlaceHolder
} // PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
