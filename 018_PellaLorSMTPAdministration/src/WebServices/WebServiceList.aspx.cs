/*
 * Lists the web-service methods described by CacheManager, grouped by service. Each service gets a
 * linked heading and a two-column table of method name and localized description. The list is
 * rebuilt in OnPreRender on every request. The refresh click handler runs earlier in the page
 * lifecycle and sets flags that make that same request ask the cache for a reload instead of a
 * shallow read.
 */
namespace PellaLor.SMTP.Administration.WebServices {
	using System;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Web;
	using PellaLor.Common.Web.Controls;
	using PellaLor.Common.Web.Controls.Resources.Text;
	using PellaLor.SMTP.Administration.Controls;

	public class WebServiceList : SMTPBasePage {
		//Controllok
		protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
		protected Content MasterContent;
		protected PellaLor.SMTP.Administration.Controls.ContentTitleControl _lblSectionTitle;
		protected System.Web.UI.Control _plcContent;
		
		protected PellaLor.Common.Web.Controls.ExImageButton _btnRefresh;

		private static readonly Guid _pageGUID = new Guid("{887D77B1-232D-47f5-832C-01E75FA3697D}");
		
		 //load
    private  bool _reload;
    /// <summary>
    /// Both flags are instance fields, so every request starts shallow and without reload unless
    /// the refresh click changes them.
    /// </summary>
    private bool _shallow;
	private const string WEB_SERVICE_SUFFIX = ".asmx";
	/// <summary>
	/// Initial capacity of the per-service method list, not an upper limit.
	/// </summary>
	private const int DEFAULT_WEB_SERVICE_METHOD_COUNT = 10;

		public WebServiceList() {
			_shallow = true;
		}

		protected override PageAccessListEnum PageAccessList {
			get {
				return PageAccessListEnum.UserLevelNoAdmin;
			}
		}

		protected override int HelpID {
			get {
				return 0;
			}
		}

		
	public override Guid PageGUID {
			get { return _pageGUID; }
		}

		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription ) {
			pageTitle = WebServiceListTextResources.GetText(languageID,0);
			pageDescription = WebServiceListTextResources.GetText(languageID,1);
		}

		
	
	protected override void GetTextResources(out string textSection , out string[] textList) {
			textSection = "SMTPWebServiceList";
			textList = WebServiceListTextResources.TEXT;
			
		}

		
	
	/// <summary>
	/// The handler is subscribed during load so ASP.NET can raise the click later in the same
	/// postback.
	/// </summary>
	protected override void SFPage_Load(object sender, EventArgs e) {
			this._btnRefresh.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(base.LanguageID, (int) PellaLor.Common.Resources.Text.CommonPhrases.CommonPhrasesEnum.RELOAD);
			this._btnRefresh.Click += new EventHandler(this._btnRefresh_Click);
		}

 /// <summary>
 /// Runs before OnPreRender, so DisplayWebServices in the same request sees _shallow false and
 /// _reload true.
 /// </summary>
 private void _btnRefresh_Click(object sender, EventArgs e) {
      _reload = true;
      _shallow = false;
    }
 
    
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			
			this._lblSectionTitle.Initialize(WebServiceListTextResources.GetText(base.LanguageID,1), HelpID, base.LanguageID);
			
    
      DisplayWebServices();
		}

		/// <summary>
		/// Expects rows grouped in runs by service name. For rows (A,m1,5), (A,m2,6), (B,m3,7) it
		/// writes heading A, a table with m1 and m2, then heading B and a table with m3. A name
		/// that reappears after a different one gets a second heading, and a null result renders
		/// nothing.
		/// </summary>
		private void DisplayWebServices() {
      string applicationPath = ASPNetHelper.GetPagePrefixSegment(this);
      string serviceName = String.Empty;
      Triplet<string,string,int> [] webServiceDescription = CacheManager.GetWebserviceMethodDescription(_shallow, _reload);
      System.Collections.Generic.List<Pair<string,int>> values = new System.Collections.Generic.List<Pair<string,int>>(DEFAULT_WEB_SERVICE_METHOD_COUNT);
      if (webServiceDescription != null) {
	      foreach (Triplet<string,string,int> line in webServiceDescription){
				  // serviceName starts empty, so the first row opens a heading; values is still
				  // empty at that point, so no table is flushed.
				  if(serviceName != line.First){
						if(values.Count != 0){
							GenerateTable(values);
						}
						
						_plcContent.Controls.Add(new System.Web.UI.LiteralControl(
							"<p>"+
								"<div>"+
									"<h2 class= \"__feedview__feedItemTitle\">" +
										"<a href=\""+applicationPath+line.First+".asmx\" class=\"__feedview__feedItemUnreadTitleLink\" target=\"_blank\">"+
											line.First+
										"</a>" +
									"</h2>" +
									"<hr size=\"1\" class=\"__feedview__feedItemTitleDelimiterUnread\"/>"
							));
						values.Clear();
					}
					values.Add( new Pair<string,int>(line.Second, line.Third));
					serviceName = line.First;
				}
	      // Flushes the last group, which the loop never writes because no later name change
	      // follows it.
	      if(values.Count != 0){
					GenerateTable(values);
				} 
			}
		}

		/// <summary>
		/// Writes one row per method: the name as given and the description looked up by its
		/// integer key. It also makes the refresh button visible, which therefore happens only when
		/// at least one row exists.
		/// </summary>
		private void GenerateTable(System.Collections.Generic.List<Pair<string,int>> values){
			this._btnRefresh.Visible = true;
			_plcContent.Controls.Add(new System.Web.UI.LiteralControl("<table width=\"100%\">"));
      foreach(Pair<string, int> stVal in values) {
				_plcContent.Controls.Add(new System.Web.UI.LiteralControl("<tr><td width=\"250\">"));
				_plcContent.Controls.Add(new System.Web.UI.LiteralControl(stVal.First));
				_plcContent.Controls.Add(new System.Web.UI.LiteralControl("</td><td>"));
				_plcContent.Controls.Add(new System.Web.UI.LiteralControl(WebServiceTextSection.GetText(base.LanguageID, stVal.Second)));
				_plcContent.Controls.Add(new System.Web.UI.LiteralControl("</td></tr>"));
			}
			_plcContent.Controls.Add(new System.Web.UI.LiteralControl("</table>"));
		}
	}
}
