/*
 * An ASP.NET administration page that shows e-mail processing statistics on six tabs: today, last
 * week, last month, custom period, mailboxes, and a statistics e-mail tab that carries a link to
 * another page. Event handlers (tab clicks, build buttons, mailbox search, usergroup selector,
 * top-10 toggle, grid mailbox clicks) don't bind data themselves. They set a per-request flag and
 * usually clear the selected mailbox. OnPreRender then calls BindData once, and BindData picks a
 * panel from the selected tab index and hands off to the statistics, custom-period or mailboxes
 * binder. The selected mailbox survives postbacks in ViewState, and the page also scripts a guided
 * tour.
 */
using System;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration
{
	public class Statistics : SMTPBasePage, ISMTPTextSection, ITextSection, IGuideProvider
	{
		/// <summary>
		/// Fills the default texts, whose positions must line up with the TextID constants below,
		/// because GetText indexes TEXT by those IDs.
		/// </summary>
		static Statistics()
		{
			_pageGUID					= new Guid("{3794AD33-A109-426a-A02B-3ADD48701D6D}");
			GUIDE_BASIC_TOUR 			= new Guid("{E4CBA5E4-38BF-4eb1-9062-CBA2143B950F}");
			// Each entry is passed to TextResource.GetText as the fallback for the matching ID in
			// the "SMTPStatistics" section.
			TEXT						= new string[] { "Statistics",
														 "Provides statistical information about the processing of e-mails",
														 "Mailboxes",
														 "Statistics e-mail",
														 "Build statistics",
														 "From date",
														 "To date",
														 "Input a date interval to retrieve statistics for the given period. Note: If the \"from date\" or \"to date\" is more than 30 days in the past, data retrieval may take longer than other types of statistics.",
													     "Show all",
													     "Show top 10"
												    };
		}
		private const string	GUIDE_BASIC_TOUR_REDIRECT_PAGE		= "AdministrationNotification.aspx?guideguid=";
		/// <summary>
		/// These indices must follow the order of the AddTab calls in SFPage_Load, because BindData
		/// and the binders compare _tabCtrl.SelectedIndex against them.
		/// </summary>
		private const int		TabIDToday							= 0;
		private const int		TabIDLastWeek						= 1;
		private const int		TabIDLastMonth						= 2;
		private const int		TabIDCustomPeriod					= 3;
		private const int		TabIDMailboxes						= 4;
		private const int		TabIDStatisticsEmail				= 5;
		private const string	TEXT_SECTION						= "SMTPStatistics";
		/// <summary>
		/// Indices into TEXT, from 0 to 9; GetText with any other value throws
		/// IndexOutOfRangeException.
		/// </summary>
		private const int		TextIDPageTitle						= 0;
		private const int		TextIDPageDescription				= 1;
		private const int		TextIDMailboxes						= 2;
		private const int		TextIDStatisticsEmail				= 3;
		private const int		TextIDBuildStatistics				= 4;
		private const int		TextIDFromDate						= 5;
		private const int		TextIDToDate						= 6;
		private const int		TextIDCustomPeriodDescription		= 7;
		private const int		TextIDShowAll						= 8;
		private const int		TextIDShowTop10						= 9;
        private static readonly Guid GUIDE_BASIC_TOUR;
		private static readonly Guid _pageGUID;
		private static readonly string[] TEXT;
		/// <summary>
		/// A plain field, so the flag lives only for the current request; postback handlers run
		/// before OnPreRender, so they can set it in time.
		/// </summary>
		private bool _doDataBind;

		protected ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected TabCtrl _tabCtrl;
		protected AutocompleteUsergroupSelector _autocompleteUsergroupSelector;
		protected PellaLor.SMTP.Web.Controls.TableDivider _tblDiv;
		protected System.Web.UI.Control _plcCustomPeriod;
		protected System.Web.UI.LiteralControl _lblCustomPeriodDescription;
		protected System.Web.UI.LiteralControl _lblCustomPeriodFromDate;
		protected DatePicker _datePickerCustomPeriodFromDate;
		protected System.Web.UI.LiteralControl _lblCustomPeriodToDate;
		protected DatePicker _datePickerCustomPeriodToDate;
		protected ExImageButton _btnCustomPeriodBuildStatistics;
		protected System.Web.UI.Control _plcMailboxes;
		protected System.Web.UI.LiteralControl _lblMailboxDescription;
		protected System.Web.UI.LiteralControl _lblMailboxFromDate;
		protected DatePicker _datePickerMailboxFromDate;
		protected System.Web.UI.LiteralControl _lblMailboxToDate;
		protected DatePicker _datePickerMailboxToDate;
		protected ExImageButton _btnMailboxBuildStatistics;
		protected DataGridMailboxesStatistics _dgMailboxes;
		protected ExImageButton _btnToggleShowType;
		protected MailboxSearchControl _ctrlSearchMailbox;
		protected StatisticsPlaceHolder _ctrlStatistics;

		/// <summary>
		/// Looks up the text for the page's current LanguageID and falls back to the matching TEXT
		/// entry.
		/// </summary>
		private string GetText(int textID)
		{
			return TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		protected override int HelpID
		{
			get
			{
				return 0;
			}
		}

		public override Guid PageGUID
		{
			get
			{
				return _pageGUID;
			}
		}

		/// <summary>
		/// Uses the languageID argument rather than the page's LanguageID, so page information can
		/// be fetched for any language.
		/// </summary>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle] );
			pageDescription	= TextResource.GetText(languageID, TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription] );
		}
		protected override void GetTextResources( out string textSection, out string[] textList )
		{
			textSection = TEXT_SECTION;
			textList	= TEXT;
		}
		protected override PageAccessListEnum PageAccessList
		{
			get { return PageAccessListEnum.UsergroupAdministrator; }
		}

		private bool DoBindData
		{
			get
			{
				return _doDataBind;
			}
			set
			{
				_doDataBind = value;
			}
		}

		/// <summary>
		/// The selected mailbox is kept as a 16-byte array in ViewState so it survives postbacks;
		/// when nothing is stored it returns Guid.Empty, which every caller treats as "no mailbox
		/// selected".
		/// </summary>
		private Guid CurrentMailboxUserID
		{
			get
			{
				byte[] bytes = ViewState[ "MailboxUserID" ] as byte[];

				if( bytes == null )
				{
					return Guid.Empty;
				}
				return new Guid( bytes );
			}
			set
			{
				ViewState[ "MailboxUserID" ] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Setup runs only on the first request; setting DoBindData here makes the first render
		/// bind data without any user action.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			if ( !Page.IsPostBack )
			{
				this._ctrlSearchMailbox.LanguageID			= base.LanguageID;
				this._ctrlSearchMailbox.UsergroupID			= this.UsergroupID;
				this._datePickerCustomPeriodFromDate.LanguageID	= base.LanguageID;
				this._datePickerCustomPeriodToDate.LanguageID		= base.LanguageID;
				this._datePickerMailboxFromDate.LanguageID		= base.LanguageID;
				this._datePickerMailboxToDate.LanguageID		= base.LanguageID;
				DoBindData = true;
				// The first four tab captions come from the shared statistics text resource, and
				// the last two come from this page's own texts.
				this._tabCtrl.AddTab( PellaLor.Common.Web.Controls.Resources.Text.StatisticsTextResource.GetText( base.LanguageID, 37 ) );
				this._tabCtrl.AddTab( PellaLor.Common.Web.Controls.Resources.Text.StatisticsTextResource.GetText( base.LanguageID, 1 ) );
				this._tabCtrl.AddTab( PellaLor.Common.Web.Controls.Resources.Text.StatisticsTextResource.GetText( base.LanguageID, 2 ) );
				this._tabCtrl.AddTab( PellaLor.Common.Web.Controls.Resources.Text.StatisticsTextResource.GetText( base.LanguageID, 23 ) );
				this._tabCtrl.AddTab( GetText(TextIDMailboxes) );
				// The second argument gives the statistics e-mail tab a target page.
				this._tabCtrl.AddTab( GetText(TextIDStatisticsEmail), "administrationnotification.aspx" );

				// The mailbox range starts as the last 30 days: on day D the pickers show D-30 to
				// D.
				this._datePickerMailboxFromDate.Date = System.DateTime.Today.AddDays( -30 );
				this._datePickerMailboxToDate.Date = System.DateTime.Today;

				// The group selector is shown only to solution administrators, and only when
				// CacheManager.GetUsergroups(true) returns a count other than 2.
				_autocompleteUsergroupSelector.Visible = SMTPSecurityManager.IsSolutionAdministrator && CacheManager.GetUsergroups( true ).Count != 2;
				_autocompleteUsergroupSelector.LanguageID = base.LanguageID;
				_autocompleteUsergroupSelector.UsergroupID = this.UsergroupID;
			}
		}

		/// <summary>
		/// Handlers are attached in OnInit so they are in place before ASP.NET raises postback
		/// events.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			this._btnCustomPeriodBuildStatistics.Click += new EventHandler(this._btnBuildStatistics_Click);
			this._btnMailboxBuildStatistics.Click += new EventHandler(this._btnBuildStatistics_Click);
			this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(this.tabCtrl_Click);
			this._dgMailboxes.MailboxClick +=	new EventHandler(this._dgMailboxes_MailboxClick);
			this._btnToggleShowType.Click +=	new EventHandler(this._btnToggleShowType_Click);
			_autocompleteUsergroupSelector.OnSelectionChanged += new BaseUsergroupSelector.OnSelectionChangedDelegate(_autocompleteUsergroupSelector_OnSelectionChanged);
		}

		/// <summary>
		/// Texts are set again on every request, because none of these assignments sit behind an
		/// IsPostBack check.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls ();
			
			this._btnCustomPeriodBuildStatistics.Text	= GetText(TextIDBuildStatistics);
			this._btnMailboxBuildStatistics.Text		= GetText(TextIDBuildStatistics);

			this._lblMailboxFromDate.Text = this._lblCustomPeriodFromDate.Text = GetText(TextIDFromDate) + ":";
			// The to-date label gets two non-breaking spaces in front of it, which separates it
			// from the from-date picker on the same line.
			this._lblMailboxToDate.Text = this._lblCustomPeriodToDate.Text = "&nbsp;&nbsp;" + GetText(TextIDToDate) + ":";

			this._lblMailboxDescription.Text = "<span class=\"WorkSpaceSubjectTxt\">" + GetText(TextIDMailboxes) + "</span>" + 
											   "<br/><br/>" + GetText(TextIDCustomPeriodDescription);

			this._lblCustomPeriodDescription.Text = "<span class=\"WorkSpaceSubjectTxt\">" + PellaLor.Common.Web.Controls.Resources.Text.StatisticsTextResource.GetText( base.LanguageID, 23 ) + "</span>" + 
				"<br/><br/>" + GetText(TextIDCustomPeriodDescription);

			// The toggle caption names the other mode: in Top10 mode it offers "Show all".
			this._btnToggleShowType.Text = _dgMailboxes.MailboxStatisticsType == DataGridMailboxesStatistics.MailboxStatisticsTypeEnum.Top10 ? GetText(TextIDShowAll) : GetText(TextIDShowTop10);

			this._ctrlSearchMailbox.SearchComplete += new BaseSearchControl.OnSearchComplete( _ctrlSearchMailbox_SearchComplete);
        }

		/// <summary>
		/// Selects the first user the search returns. If results is null or empty, the selection
		/// stays Guid.Empty and the mailboxes tab falls back to the grid.
		/// </summary>
		private void _ctrlSearchMailbox_SearchComplete(object sender, PluginUserList results)
		{
			this.CurrentMailboxUserID = Guid.Empty;

			if( results != null )
			{
				PluginUserList users = results;

				if( users.Count > 0 )
				{
					this.CurrentMailboxUserID = users[0].UniqueID;
				}
			}

			this.DoBindData = true;
		}

		/// <summary>
		/// Switching usergroup clears the selected mailbox and the search box, so no mailbox from
		/// the previous group stays selected.
		/// </summary>
		private void _autocompleteUsergroupSelector_OnSelectionChanged( Guid usergroupID )
		{
			this.UsergroupID = usergroupID;
			this.CurrentMailboxUserID = Guid.Empty;

			//search textbox
			_ctrlSearchMailbox.UsergroupID = usergroupID;
			_ctrlSearchMailbox.Clear();

			DoBindData = true;
		}

		/// <summary>
		/// Shared by both build buttons; clearing the mailbox makes the mailboxes tab show the grid
		/// again instead of a single mailbox chart.
		/// </summary>
		private void _btnBuildStatistics_Click(object sender, EventArgs e)
		{
			DoBindData = true;
			this.CurrentMailboxUserID = Guid.Empty;
		}

		/// <summary>
		/// Binding is deferred until after all postback events have run, so it sees the final tab,
		/// dates and selection, and it runs at most once per request.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			if ( DoBindData )
			{
				BindData();
			}
		}

		/// <summary>
		/// On the custom tab both dates are reset to MinValue, which ValidateDatePickers treats as
		/// unset, so no chart appears until the user picks both dates. The mailboxes tab gets a
		/// cleared, collapsed search and the default 30-day range.
		/// </summary>
		private void tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			DoBindData = true;
			this.CurrentMailboxUserID = Guid.Empty;

			if( this._tabCtrl.SelectedIndex == TabIDCustomPeriod )
			{
				_datePickerCustomPeriodFromDate.Date = DateTime.MinValue;
				_datePickerCustomPeriodToDate.Date = DateTime.MinValue;
			}
			else if( this._tabCtrl.SelectedIndex == TabIDMailboxes )
			{
				_ctrlSearchMailbox.Clear();
				_ctrlSearchMailbox.IsCollapsed = true;
				_datePickerMailboxFromDate.Date = System.DateTime.Today.AddDays( -30 );
				_datePickerMailboxToDate.Date = System.DateTime.Today;
			}
		}

		/// <summary>
		/// At most one of the three panels becomes visible. On the statistics e-mail tab (index 5)
		/// all three are hidden and nothing is bound.
		/// </summary>
		private void BindData()
		{
			this._ctrlStatistics.Visible = _tabCtrl.SelectedIndex == TabIDToday || _tabCtrl.SelectedIndex == TabIDLastWeek || _tabCtrl.SelectedIndex == TabIDLastMonth;
			this._plcCustomPeriod.Visible = _tabCtrl.SelectedIndex == TabIDCustomPeriod;
			this._plcMailboxes.Visible = _tabCtrl.SelectedIndex == TabIDMailboxes;

			if( this._ctrlStatistics.Visible )
			{
				BindStatisticsData();
			}
			else if( _plcCustomPeriod.Visible )
			{
				BindCustomPeriodData();
			}
			else if( _plcMailboxes.Visible )
			{
				BindMailboxesData();
			}
		}

		/// <summary>
		/// Called directly for tabs 0 to 2, and from BindCustomPeriodData and BindMailboxesData
		/// after they validate dates; each branch sets the range, and all but the mailboxes branch
		/// also set the title.
		/// </summary>
		private void BindStatisticsData()
		{
			this._ctrlStatistics.LanguageID = base.LanguageID;
			this._ctrlStatistics.UniqueUserID = this.CurrentMailboxUserID;
			this._ctrlStatistics.UsergroupID = this.UsergroupID;

			if ( _tabCtrl.SelectedIndex == TabIDToday )
			{
				this._ctrlStatistics.StatisticsType = StatisticsPlaceHolder.StatisticsTypeEnum.Today;
				DateTime dateTime = DateTime.Now;
				// The end is cut down to the current hour and the start is 23 hours earlier: at
				// 14:37 the range runs from 15:00 yesterday to 14:00 today.
				this._ctrlStatistics.EndDate = new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0 );
				this._ctrlStatistics.StartDate = this._ctrlStatistics.EndDate.AddHours( -23 );
				this._ctrlContentTitle.Initialize( GetText(TextIDPageTitle) + " :: " + this._ctrlStatistics.PeriodText, this.HelpID, base.LanguageID );
			}
			else if ( _tabCtrl.SelectedIndex == TabIDLastWeek )
			{
				this._ctrlStatistics.StatisticsType = StatisticsPlaceHolder.StatisticsTypeEnum.LastWeek;
				DateTime dateTime = DateTime.Now;
				// The end is the next full hour (14:37 becomes 15:00). Today plus one hour, cut
				// back to midnight, is today's midnight, so on day D the start is D-7 00:00.
				dateTime = dateTime.AddHours( 1 );
				this._ctrlStatistics.EndDate = new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0 );
				dateTime = DateTime.Today;
				dateTime = dateTime.AddHours( 1 );
				this._ctrlStatistics.StartDate = new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0 ).AddDays( -7 );
				this._ctrlContentTitle.Initialize( GetText(TextIDPageTitle) + " :: " + this._ctrlStatistics.PeriodText, this.HelpID, base.LanguageID );
			}
			else if ( _tabCtrl.SelectedIndex == TabIDLastMonth )
			{
				this._ctrlStatistics.StatisticsType = StatisticsPlaceHolder.StatisticsTypeEnum.LastMonth;
				DateTime dateTime = DateTime.Now;
				dateTime = dateTime.AddHours( 1 );
				this._ctrlStatistics.EndDate = new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0 );
				dateTime = DateTime.Today;
				dateTime = dateTime.AddHours( 1 );
				// Same as last week, but the start goes back one calendar month from today's
				// midnight.
				this._ctrlStatistics.StartDate = new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0 ).AddMonths( -1 );
				this._ctrlContentTitle.Initialize( GetText(TextIDPageTitle) + " :: " + this._ctrlStatistics.PeriodText, this.HelpID, base.LanguageID );
			}
			else if ( _tabCtrl.SelectedIndex == TabIDCustomPeriod )
			{
				//Custom chart resolution
				TimeSpan span = _datePickerCustomPeriodToDate.Date - _datePickerCustomPeriodFromDate.Date;
				// span.Days counts whole days. From D to D+1 (1 day) the end becomes D+1 23:00;
				// from D to D+5 it becomes D+5 01:00; from D to D+20 it becomes D+20 23:00.
				if ( span.Days <= 1 )
				{
					//Hourly chart
					this._ctrlStatistics.StartDate = _datePickerCustomPeriodFromDate.Date;
					this._ctrlStatistics.EndDate = _datePickerCustomPeriodToDate.Date.AddHours(23);
				}
				else if ( span.Days <= 7 )
				{
					//Daily chart
					this._ctrlStatistics.StartDate = _datePickerCustomPeriodFromDate.Date;
					this._ctrlStatistics.EndDate = _datePickerCustomPeriodToDate.Date.AddHours(1);
				}
				else
				{
					this._ctrlStatistics.StartDate = _datePickerCustomPeriodFromDate.Date;
					this._ctrlStatistics.EndDate = _datePickerCustomPeriodToDate.Date.AddHours(23);
				}
				
				this._ctrlStatistics.StatisticsType = StatisticsPlaceHolder.StatisticsTypeEnum.Custom;
				// The title uses PeriodText, which the placeholder exposes for the settings just
				// applied.
				this._ctrlContentTitle.Initialize( GetText(TextIDPageTitle) + " :: " + this._ctrlStatistics.PeriodText, this.HelpID, base.LanguageID );
			}
			else if ( _tabCtrl.SelectedIndex == TabIDMailboxes )
			{
				// Uses the same day-span rules as the custom tab, applied to the mailbox pickers;
				// UniqueUserID was already set above to the selected mailbox.
				TimeSpan span = _datePickerMailboxToDate.Date - _datePickerMailboxFromDate.Date;
				if ( span.Days <= 1 )
				{
					//Hourly chart
					this._ctrlStatistics.StartDate = _datePickerMailboxFromDate.Date;
					this._ctrlStatistics.EndDate = _datePickerMailboxToDate.Date.AddHours(23);
				}
				else if ( span.Days <= 7 )
				{
					//Daily chart
					this._ctrlStatistics.StartDate = _datePickerMailboxFromDate.Date;
					this._ctrlStatistics.EndDate = _datePickerMailboxToDate.Date.AddHours(1);
				}
				else
				{
					this._ctrlStatistics.StartDate = _datePickerMailboxFromDate.Date;
					this._ctrlStatistics.EndDate = _datePickerMailboxToDate.Date.AddHours(23);
				}

				// The two flags are combined; the title is left to BindMailboxesData, which sets
				// it before calling here.
				this._ctrlStatistics.StatisticsType = StatisticsPlaceHolder.StatisticsTypeEnum.Custom | StatisticsPlaceHolder.StatisticsTypeEnum.Mailbox;
			}
		}

		private void BindCustomPeriodData()
		{
			// The title is set even when the dates are incomplete and the chart is hidden.
			this._ctrlContentTitle.Initialize( GetText(TextIDPageTitle) + " :: " + PellaLor.Common.Web.Controls.Resources.Text.StatisticsTextResource.GetText( base.LanguageID, 23 ), this.HelpID, base.LanguageID );

			if ( ValidateDatePickers( _datePickerCustomPeriodFromDate, _datePickerCustomPeriodToDate ) )
			{
				this._ctrlStatistics.Visible = true;

				BindStatisticsData();
			}
			else
			{
				this._ctrlStatistics.Visible = false;
			}
		}

		/// <summary>
		/// Returns false and leaves both pickers untouched if either date is MinValue. Otherwise it
		/// writes back normalized dates: if from is Today+3 and to is Today-2, they swap to Today-2
		/// and Today+3, and the end is then clamped to Today.
		/// </summary>
		private bool ValidateDatePickers( DatePicker ctrlFrom, DatePicker ctrlTo )
		{
			if ( ctrlFrom.Date != System.DateTime.MinValue && ctrlTo.Date != System.DateTime.MinValue )
			{
				if ( ctrlFrom.Date > ctrlTo.Date )
				{
					DateTime temp = ctrlFrom.Date;
					ctrlFrom.Date = ctrlTo.Date;
					ctrlTo.Date = temp;
				}
				if ( ctrlFrom.Date > DateTime.Today )
				{
					ctrlFrom.Date = DateTime.Today;
				}
				if ( ctrlTo.Date > DateTime.Today )
				{
					ctrlTo.Date = DateTime.Today;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Invalid dates bind nothing. With no mailbox selected, the grid is filled; with a mailbox
		/// selected, its chart is shown and the grid isn't rebound.
		/// </summary>
		private void BindMailboxesData()
		{
			this._ctrlContentTitle.Initialize( GetText(TextIDPageTitle) + " :: " + GetText(TextIDMailboxes), this.HelpID, base.LanguageID );

			if ( ValidateDatePickers( _datePickerMailboxFromDate, _datePickerMailboxToDate ) )
			{
				if( CurrentMailboxUserID == Guid.Empty )
				{
					//Load all mailboxes
					//search mailboxes
					_dgMailboxes.AllowPaging = false;
					// Paging is turned off and the page size maximized, so every returned row sits
					// on one page.
					_dgMailboxes.PageSize = int.MaxValue;
					_dgMailboxes.CurrentPageIndex = 0;
					
					//This value depends on Date selection
					DateTime from = System.DateTime.Today.AddDays( -30 );
					DateTime to = System.DateTime.Today.AddHours( 23 );

					TimeSpan span = _datePickerMailboxToDate.Date - _datePickerMailboxFromDate.Date;
					if ( span.Days <= 1 )
					{
						//Hourly chart
						from = _datePickerMailboxFromDate.Date;
						// These ends differ from BindStatisticsData: a span of 1 day or less adds
						// a whole day, up to 7 days adds one hour, and longer spans end at the
						// to-date's midnight.
						to = _datePickerMailboxToDate.Date.AddDays(1);
					}
					else if ( span.Days <= 7 )
					{
						//Daily chart
						from = _datePickerMailboxFromDate.Date;
						to = _datePickerMailboxToDate.Date.AddHours(1);
					}
					else
					{
						from = _datePickerMailboxFromDate.Date;
						to = _datePickerMailboxToDate.Date;
					}

					// The global usergroup is passed as Guid.Empty. The row limit is 10 in Top10
					// mode and ulong.MaxValue otherwise.
					_dgMailboxes.DataSource	= SMTPAdministrationFactory.Current.GetTopMailboxStatistics(
						from, to, UsergroupID == Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID ?  Guid.Empty : UsergroupID, this._dgMailboxes.MailboxStatisticsType == DataGridMailboxesStatistics.MailboxStatisticsTypeEnum.Top10 ? 10UL : ulong.MaxValue );
					_dgMailboxes.DataBind();
				}

				// CurrentMailboxUserID doesn't change inside the block above, so this branch and
				// the grid branch never both run in one call.
				if( CurrentMailboxUserID != Guid.Empty )
				{
					this._ctrlStatistics.Visible = true;

					BindStatisticsData();
				}
			}
		}

		/// <summary>
		/// Senders other than a LinkButton are ignored. The CommandArgument must be a Guid string,
		/// because new Guid throws on any other format.
		/// </summary>
		private void _dgMailboxes_MailboxClick(object sender, EventArgs e)
		{
			if( sender != null && sender is LinkButton )
			{
				// Storing the mailbox makes the next BindMailboxesData skip the grid and chart
				// this mailbox.
				this.CurrentMailboxUserID = new Guid( ((LinkButton)sender).CommandArgument );
				DoBindData = true;
			}
		}

		/// <summary>
		/// Flips between Top10 and All and clears the selected mailbox; if the mode is neither, it
		/// is left unchanged but data is still rebound.
		/// </summary>
		private void _btnToggleShowType_Click(object sender, EventArgs e)
		{
			if ( _dgMailboxes.MailboxStatisticsType == DataGridMailboxesStatistics.MailboxStatisticsTypeEnum.Top10 )
			{
				_dgMailboxes.MailboxStatisticsType = DataGridMailboxesStatistics.MailboxStatisticsTypeEnum.All;
				this.CurrentMailboxUserID = Guid.Empty;
			}
			else if ( _dgMailboxes.MailboxStatisticsType == DataGridMailboxesStatistics.MailboxStatisticsTypeEnum.All )
			{
				_dgMailboxes.MailboxStatisticsType = DataGridMailboxesStatistics.MailboxStatisticsTypeEnum.Top10;
				this.CurrentMailboxUserID = Guid.Empty;
			}

			// The caption is updated here so this response shows the label for the new mode.
			this._btnToggleShowType.Text = _dgMailboxes.MailboxStatisticsType == DataGridMailboxesStatistics.MailboxStatisticsTypeEnum.Top10 ? GetText(TextIDShowAll) : GetText(TextIDShowTop10);

			DoBindData = true;
		}

		#region Guide
		/// <summary>
		/// This overload emits no guide commands.
		/// </summary>
		public void EmitGuideCommands( PellaLor.Common.Web.Controls.IGuideManager guideManager)
		{
		}

		/// <summary>
		/// Only the basic tour is scripted. It shows messages while moving the arrow down the tabs,
		/// then redirects to the notification page with the guide GUID in the query string and sets
		/// DisablePopUps.
		/// </summary>
		public void EmitGuideCommands( PellaLor.Common.Web.Controls.IGuideManager guideManager, Guid guideGuid)
		{
			if(guideGuid == GUIDE_BASIC_TOUR)
			{
				guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.TextIDWelcomeOnStatisticsPage), 5000);
                guideManager.SetVisible(guideManager.ArrowID);
                guideManager.MoveToAbsPosition(guideManager.ArrowID, 160, 300);

				guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.TextIDPickDiffIntervals), 5000);
                guideManager.MoveToAbsPosition(guideManager.ArrowID, 160, 380);
				guideManager.Wait(1000);
                guideManager.MoveToAbsPosition(guideManager.ArrowID, 160, 480);
				guideManager.Wait(1000);

                guideManager.MoveToAbsPosition(guideManager.ArrowID, 160, 650);

				guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.TextIDStatisticsEmail), 5000);
				guideManager.ShowMessage( guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.TextIDClickOnTab), 5000);

                guideManager.Redirect(GUIDE_BASIC_TOUR_REDIRECT_PAGE + GUIDE_BASIC_TOUR.ToString());
                DisablePopUps = true;
			}
		}

		/// <summary>
		/// Builds a new one-entry array on each access, pairing the basic tour GUID with its
		/// localized name and start-page text.
		/// </summary>
		public PellaLor.Common.Datatypes.Triplet<Guid, string, string>[] GuideList
		{
			get 
			{
				return new Triplet<Guid, string, string>[] 
						{ 
							new Triplet<Guid, string, string>( GUIDE_BASIC_TOUR, IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.TextIDGuideName), IntroductionGuideTextResources.GetText(LanguageID, IntroductionGuideTextResources.TextIDStartPage))
						};
			}
		}
		#endregion
	}
}
