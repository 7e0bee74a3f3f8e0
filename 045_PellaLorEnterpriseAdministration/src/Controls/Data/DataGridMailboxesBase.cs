using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Administration.Resources.Text;
using SortableColumn = PellaLor.Common.Web.Controls.Data.SortableColumn;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
	/// <summary>
	/// Grid of mailboxes whose column set comes from an array of ColumnInfo entries; each entry's
	/// position in that array decides both its column order and the cell index the checkbox and
	/// radio helpers read.
	/// </summary>
	public class DataGridMailboxesBase : ExDataGrid
	{
		public enum ColumnTypeEnum : int
		{
			UniqueID = 0,
			UserType,
			ChooseUserRadio,
			ChooseUserCheckbox,
			PellaLorEnabled,
			VIRUSfighterEnabled,
			Username,
			Fullname,
			MailboxAddresses,
			CatchAllDomains,
			ConfigureButton,
			DeleteButton,
			WildcardAddresses,
			IntelligentRoutingCount,
			WildcardAddressCount,
			CatchAllCount,
			// the names the Exchange edition's extended SMTP filtering grids and administration give the
			// columns above
			Selector = ChooseUserCheckbox,
			SelectCheck = ChooseUserCheckbox,
			IntelligentRoutingChooseMailboxes = ChooseUserCheckbox,
			Select = ChooseUserRadio,
			Image = UserType,
			OrganizationNodeIcon = UserType,
			UserName = Username,
			FullName = Fullname,
			Title = Fullname,
			PrimaryMail = MailboxAddresses,
			Domains = CatchAllDomains,
			ConfigureMailbox = ConfigureButton,
			ConfigureExtensions = ConfigureButton,
			Delete = DeleteButton,
			Remove = DeleteButton,
			// and the columns they name that this grid draws none of (a grid that names one draws it itself, or leaves it out)
			OriginalRecipientAddress = CatchAllCount + 1,
			OrganizationalUnit,
			SelectorStatus,
			Note
		}
		protected enum DataGridTypeEnum : byte
		{
			Full = 0,
			Search,
			MultipleSelect,
			CatchAll,
			// the name the choose-mailbox grid gives the grid of one mailbox to pick (a radio button a row)
			DataGridSelectMailbox = Search,
			// and the grid of the mailboxes whose policy changes (a check box a row)
			ChangeMultipleUsersPolicy = MultipleSelect,
			// and the grid of the mailboxes intelligent routing may route to (the Exchange edition's, a check box a row)
			IntelligentRoutingChooseUsers = MultipleSelect
		}
		/// <summary>
		/// Pairs the type of a column with its current state. State is mutable so that
		/// SetColumnState can change it in place within the array.
		/// </summary>
		protected struct ColumnInfo
		{
			public ColumnState State;
			public readonly ColumnTypeEnum Type;

			public ColumnInfo(ExDataGrid.ColumnState columnState, ColumnTypeEnum columnType)
			{
				State = columnState;
				Type = columnType;
			}
		}

		protected internal const string SORTABLE_COLUMN_USERNAME = "Username";
		protected internal const string SORTABLE_COLUMN_FULLNAME = "Name";
		protected internal const string SORTABLE_COLUMN_PRIMARY_SMTP_ADDRESS = "PrimarySMTPAddress";

		private readonly ColumnInfo[] _columnInfos;
		protected readonly bool Sortable = true;

		public event EventHandler ConfigureMailboxClick;
		protected sealed class CTextHeaderColumn : ITemplate
		{
			readonly string _headerText;

			public CTextHeaderColumn(string headerText)
			{
				_headerText = headerText;
			}

			public void InstantiateIn(Control container)
			{
				Label lbl = new Label();
				lbl.Text = _headerText;
				container.Controls.Add(lbl);
			}
		}
		/// <summary>
		/// Class to create Username template for the column
		/// </summary>
		public sealed class CTemplateUsernameColumn : ITemplate
		{
			/// <summary>
			/// Standard constructor
			/// </summary>
			public CTemplateUsernameColumn()
			{
			}

			/// <summary>
			/// Used for initializing this template
			/// </summary>
			/// <param name="container">the container</param>
			public void InstantiateIn(Control container)
			{
				Literal ltr = new Literal();
				ltr.DataBinding += new EventHandler(lbl_DataBinding);
				container.Controls.Add(ltr);
			}

			/// <summary>
			/// Databinds this literal
			/// </summary>
			/// <param name="sender">... the sender</param>
			/// <param name="e">and the eventargs</param>
			static void lbl_DataBinding(object sender, EventArgs e)
			{
				Literal ltr = sender as Literal;
				DataGridItem container = ltr.NamingContainer as DataGridItem;

				IEnterpriseUser user = GetObject<IEnterpriseUser>(container);
				ltr.Text = Functions.HtmlEncode(user.Username);
			}
		}

		/// <summary>
		/// Class to create FullName template for the column
		/// </summary>
		public sealed class CTemplateFullnameColumn : ITemplate
		{
			/// <summary>
			/// Standard constructor
			/// </summary>
			public CTemplateFullnameColumn()
			{
			}

			/// <summary>
			/// Used for initializing this template
			/// </summary>
			/// <param name="container">the container</param>
			public void InstantiateIn(Control container)
			{
				Literal ltr = new Literal();
				ltr.DataBinding += new EventHandler(lbl_DataBinding);
				container.Controls.Add(ltr);
			}

			/// <summary>
			/// Databinds this literal
			/// </summary>
			/// <param name="sender">... the sender</param>
			/// <param name="e">and the eventargs</param>
			static void lbl_DataBinding(object sender, EventArgs e)
			{
				Literal ltr = sender as Literal;
				DataGridItem container = ltr.NamingContainer as DataGridItem;

				IEnterpriseUser user = GetObject<IEnterpriseUser>(container);
				ltr.Text = Functions.HtmlEncode(user.Name);
			}
		}
		/// <summary>
		/// Class to create a template to put radiobutton in the first column
		/// </summary>
		public sealed class CTemplateChooseUserRadioColumn : ITemplate
		{
			/// <summary>
			/// Standard constructor
			/// </summary>
			public CTemplateChooseUserRadioColumn()
			{
			}

			/// <summary>
			/// This method instantiates a radiobutton in the container
			/// </summary>
			/// <param name="container">the container</param>
			public void InstantiateIn(Control container)
			{
				ExRadioButton rdbtn = new ExRadioButton();
				rdbtn.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(rdbtn);
			}

			/// <summary>
			/// Event handler for the databind event, where the userid is written into the input value attribute
			/// </summary>
			static void OnDataBinding(object sender, EventArgs e)
			{
				ExRadioButton rdbtn = sender as ExRadioButton;
				DataGridItem dgi = (DataGridItem)rdbtn.NamingContainer;
				IEnterpriseUser user = GetObject<IEnterpriseUser>(dgi);
				// Every row shares this group name, so only one radio button in the grid can be
				// selected. Its value, the user's UniqueID, is what GetEnabledRadioButton returns.
				rdbtn.GroupName = "rdbUniqueID";
				rdbtn.InputAttributes["value"] = user.UniqueID.ToString();
			}
		}

		/// <summary>
		/// Class to create a template to put checkbox in the first column
		/// </summary>
		public sealed class CTemplateChooseUserCheckBoxColumn : ITemplate
		{
			/// <summary>
			/// Standard constructor
			/// </summary>
			public CTemplateChooseUserCheckBoxColumn()
			{
			}

			/// <summary>
			/// This method instantiates a literal for the checkbox in the container
			/// </summary>
			/// <param name="container">the container</param>
			public void InstantiateIn(Control container)
			{
				LiteralControl chk = new LiteralControl();
				chk.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(chk);
			}

			/// <summary>
			/// Event handler for the databind event, where the userid is written into the input value attribute
			/// </summary>
			static void OnDataBinding(object sender, EventArgs e)
			{
				LiteralControl chk = (LiteralControl)sender;
				DataGridItem dgi = (DataGridItem)chk.NamingContainer;
				IEnterpriseUser user = GetObject<IEnterpriseUser>(dgi);
				// Written as raw HTML rather than a server control, so the ticked values come back
				// as one posted form field named chkUniqueMailboxID and are not read through
				// Items.
				chk.Text = "<input type=\"checkbox\" value=\"" + user.UniqueID + "\" name=\"chkUniqueMailboxID\"/>";
			}
		}
		/// <summary>
		/// Class to create Mailbox/SMTP Address template for the column
		/// </summary>
		public sealed class CTemplateMailboxAddresses : CDataGridTemplate
		{
			/// <summary>
			/// Standard constructor
			/// </summary>
			public CTemplateMailboxAddresses()
			{
			}

			/// <summary>
			/// Used for initializing this template
			/// </summary>
			/// <param name="container">the container</param>
			public override void InstantiateIn(Control container)
			{
				Literal ltr = new Literal();
				ltr.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(ltr);
			}

			/// <summary>
			/// Databinds this literal
			/// </summary>
			/// <param name="sender">... the sender</param>
			/// <param name="e">and the eventargs</param>
			static void OnDataBinding(object sender, EventArgs e)
			{
				Literal lit = sender as Literal;
				DataGridItem container = lit.NamingContainer as DataGridItem;

				IPluginMailEnabledEntity user = GetObject<IPluginMailEnabledEntity>(container);
				lit.Text = FormatEmailAddresses(user);
			}

			/// <summary>
			/// Returns the mailbox addresses as a multiline string
			/// </summary>
			/// <param name="user">user containing the mailbox addresses as properties</param>
			/// <returns>the mailbox addresses as a multiline string</returns>
			public static string FormatEmailAddresses(IPluginMailEnabledEntity user)
			{
				// Used only as the suffix of the element ids, which keeps the collapse/expand
				// pairs of different rows apart.
				string routeDomainId = user.UniqueID.ToString();

				List<string> lst = new List<string>();
				if (!String.IsNullOrEmpty(user.PrimarySMTPAddress))
				{
					lst.Add(user.PrimarySMTPAddress);
				}
				if(user.SecondarySMTPAddresses.Length > 0)
				{
					foreach(string s in user.SecondarySMTPAddresses)
					{
						// Null or empty secondary addresses are dropped, so they never produce an
						// empty line.
						if(!String.IsNullOrEmpty(s))
						{
							lst.Add(s);
						}
					}
				}

				StringBuilder sbldr = new StringBuilder(512);
				foreach (string str in lst)
				{
					if (sbldr.Length != 0)
						sbldr.Append("<br/>");
					// Each address is encoded on its own before the raw "<br/>" separators are
					// added, so the separators stay markup.
					sbldr.Append(Functions.HtmlEncode(str));
				}
				string retval = sbldr.ToString();

				int linebreak = retval.IndexOf("<br/>", StringComparison.InvariantCulture);
				if (retval.Length >= 20 && linebreak != -1)
				{
					// trunctuate
					string firstElem = retval.Substring(0, linebreak) + " [...]";
					// Two divs toggled by the client script: the collapsed one shows the first
					// address followed by " [...]", and the hidden expanded one shows every
					// address. Both ids end in the entity's UniqueID, so every row gets its own
					// pair of ids.
					return string.Format(
"<div id=\"{0}\" onclick=\"javascript:SfCJS.CollapseExpandItems('{0}','{1}');\" style=\"display: block; visibility: visible; cursor: hand;\"><img src=\"img/toggleOut.gif\" style=\"border-width:0px;\"/>&nbsp;{2}</div>" +
"<div id=\"{1}\" onclick=\"javascript:SfCJS.CollapseExpandItems('{0}','{1}');\" style=\"display: none; visibility: hidden; cursor: hand;\"><img src=\"img/toggleIn.gif\" style=\"border-width:0px;\"/>&nbsp;{3}</div>"
, "routeDomainCollapsed" + routeDomainId, "routeDomainExpanded" + routeDomainId, firstElem, retval.Replace("<br/>", "<br/><img src=\"/img/tdot.gif\" width=\"9\"/>&nbsp;"));
				}
				else
				{
					return retval;
				}
			}
		}

		/// <summary>
		/// Template for adding user types as icons to the columns
		/// </summary>
		public sealed class CTemplateUserTypeColumn : CDataGridTemplate
		{
			/// <summary>
			/// This method instantiates a img-tag in the container
			/// </summary>
			/// <remarks>based on the usertype the ccorrect icon will be selected</remarks>
			/// <param name="container">the container</param>
			public override void InstantiateIn(Control container)
			{
				Literal imgcontainer = new Literal();
				imgcontainer.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(imgcontainer);
			}

			/// <summary>
			/// Databind this element
			/// </summary>
			/// <param name="sender">the sender</param>
			/// <param name="e">the event args</param>
			public void OnDataBinding(object sender, EventArgs e)
			{
				// gets the usertype and creates correct icon
				Literal lbl = sender as Literal;
				DataGridItem container = lbl.NamingContainer as DataGridItem;

				IPluginUserDirectoryEntity user = GetObject<IPluginUserDirectoryEntity>(container);
				string s = string.Empty;
				switch (user.UserType)
				{
					case UserTypeEnum.AuthenticationUser:
						s = ASPNetHelper.GetSolutionWebImage("user_16x16.png");
						break;
					case UserTypeEnum.MailContact:
						s = ASPNetHelper.GetSolutionWebImage("user_contact_16x16.png");
						break;
					case UserTypeEnum.MailDisabledUser:
						s = ASPNetHelper.GetSolutionWebImage("user_delete_16x16.png");
						break;
					case UserTypeEnum.MailEnabledUser:
						s = ASPNetHelper.GetSolutionWebImage("users_16x16.png");
						break;
					case UserTypeEnum.ExUsergroup:
						s = ASPNetHelper.GetSolutionWebImage("folder_16x16.png");
						break;
					case UserTypeEnum.ExDirectoryGroup:
						s = ASPNetHelper.GetSolutionWebImage("users_16x16.png");
						break;
					case UserTypeEnum.MailDisabledAdministrator:
						s = ASPNetHelper.GetSolutionWebImage("disableduser_16x16.png");
						break;
					case UserTypeEnum.MailSharedMailbox:
						s = ASPNetHelper.GetSolutionWebImage("roommailbox_16x16.png");
						break;
					case UserTypeEnum.MailResourceMailbox:
						s = ASPNetHelper.GetSolutionWebImage("equipmailbox_16x16.png");
						break;
					case UserTypeEnum.MailLinkedMailbox:
						s = ASPNetHelper.GetSolutionWebImage("linkedmailbox_16x16.png");
						break;
					default:
						break;
				}
				// A user type with no icon mapping leaves the cell empty.
				if (s.Length > 0)
				{
					lbl.Text = "<img src=\""+s+"\" style=\"border-width:0px;\" align=\"middle\" vspace=\"1\"/>";
				}
			}
		}

		/// <summary>
		/// Template for adding checkboxes to the columns
		/// </summary>
		public sealed class CTemplateCheckUserColumn : CDataGridTemplate
		{
			string _ctrlName = String.Empty;
			readonly UserStateEnum _userState;

			public CTemplateCheckUserColumn(string ctrlName, UserStateEnum userState) : this(ctrlName, userState, true) { }
			public CTemplateCheckUserColumn(string ctrlName, UserStateEnum userState, bool enabled)
			{
				_ctrlName = ctrlName;
				_userState = userState;
				CurrentColumnState = enabled ? ColumnState.Enabled : ColumnState.Disabled;
			}

			/// <summary>
			/// This method instantiates a checkbox tag in the container
			/// </summary>
			/// <param name="container">the container</param>
			public override void InstantiateIn(Control container)
			{
				CheckBox chk = new CheckBox();
				chk.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(chk);
			}

			/// <summary>
			/// Databind this element
			/// </summary>
			/// <param name="sender">the sender</param>
			/// <param name="e">the event args</param>
			public void OnDataBinding(object sender, EventArgs e)
			{
				// set the check value
				CheckBox chk = sender as CheckBox;
				DataGridItem container = chk.NamingContainer as DataGridItem;

				IEnterpriseUser user = GetObject<IEnterpriseUser>(container);
				UserStateEnum s = user.UserState;
				// The box is editable only when its column is Enabled. In a hosted solution the
				// user must also belong to a user group, meaning UsergroupID is not the empty
				// Guid.
				chk.Enabled = CurrentColumnState == ColumnState.Enabled && (!EnterpriseSecurityManager.IsHostedSolution || (EnterpriseSecurityManager.IsHostedSolution && (new Guid(Convert.ToString(user.UsergroupID)) != Guid.Empty)));
				// Checked only when every bit of _userState is set in the user's state flags.
				chk.Checked = ((s & _userState) == _userState) ? true : false;
				// used in fetching the user domain combination of unique identifier keys
				chk.InputAttributes.Add("value", user.UniqueID.ToString());
			}
		}

		/// <summary>
		/// Template for adding images to the header columns
		/// </summary>
		public sealed class CMultipleImageHeaderTemplate : ITemplate
		{
			readonly string[] _arrImgSrc;
			readonly int _spacing;
			readonly string _id;

			public CMultipleImageHeaderTemplate(string[] arrImgSrc, int spacing, string id)
			{
				_arrImgSrc = arrImgSrc;
				_spacing = spacing;
				_id = id;
			}

			/// <summary>
			/// This method instantiates images in the column header
			/// </summary>
			/// <param name="container">the container</param>
			public void InstantiateIn(Control container)
			{
				// The wrapping span is emitted only when an id is given, and its closing tag is
				// added under the same condition.
				LiteralControl lit = new LiteralControl(_id == null ? string.Empty : "<span id=\"" + _id + "\">");
				for (int i = 0, end = _arrImgSrc.Length; i != end; i++)
				{
					// The spacer image goes only between icons, never before the first one, and is
					// left out when spacing is zero.
					if (i != 0)
					{
						if (_spacing != 0)
							lit.Text += "<img src=\"/img/tdot.gif\" width=\"" + _spacing + "\"/>";
					}
					lit.Text += "<img src=\"" + _arrImgSrc[i] +"\" class=\"pngFix\"/>";
				}
				if (_id != null)
					lit.Text += "</span>";
				container.Controls.Add(lit);
			}
		}

		/// <summary>
		/// Event when clicking configure mailbox 
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">clicked column</param>
		void OnConfigureMailboxClick(object sender, EventArgs e)
		{
			// Passes the button's sender and arguments unchanged to subscribers; nothing happens
			// when no one has subscribed.
			if (ConfigureMailboxClick != null)
				ConfigureMailboxClick(sender, e);
		}

		/// <summary>
		/// Blocks construction without a column layout.
		/// </summary>
		private DataGridMailboxesBase()
		{
		}
		/// <summary>
		/// The constructor that sets the size of the array of columns to display
		/// </summary>
		protected DataGridMailboxesBase(ColumnInfo[] columnInfos, bool sortable) : this(columnInfos)
		{
			// Decides whether the Create*TemplateColumn helpers build sortable headers or plain
			// ones; it can only be set by a constructor.
			Sortable = sortable;
		}
		protected DataGridMailboxesBase(ColumnInfo[] columnInfos) : base(new ColumnState[0])
		{
			_columnInfos = columnInfos;
			int COLUMNS_COUNT = _columnInfos.Length;
			// ColumnStates is sized to match _columnInfos so that entry i of each describes the
			// same column.
			ColumnStates = new ColumnState[COLUMNS_COUNT]; // must be set prior to calling CreateColumns
			for (int i = 0; i != COLUMNS_COUNT; i++)			
				ColumnStates[i] = columnInfos[i].State;
		}
		protected DataGridMailboxesBase(DataGridTypeEnum type) : this(GetColumnInfo(type))
		{

		}
		/// <summary>
		/// Builds the column layout for a preset grid type. Any other type, CatchAll included,
		/// throws ArgumentException.
		/// </summary>
		static ColumnInfo[] GetColumnInfo(DataGridTypeEnum type)
		{
			switch (type)
			{
				case DataGridTypeEnum.Full:
					return new ColumnInfo[]
						{
							new ColumnInfo(ColumnState.Hidden, ColumnTypeEnum.UniqueID),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.UserType),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.PellaLorEnabled),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.VIRUSfighterEnabled),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.Username),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.Fullname),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.MailboxAddresses),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.ConfigureButton),
						};
				case DataGridTypeEnum.Search:
					return new ColumnInfo[]
						{
							new ColumnInfo(ColumnState.Hidden, ColumnTypeEnum.UniqueID),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.UserType),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.ChooseUserRadio),
							new ColumnInfo(ColumnState.Disabled, ColumnTypeEnum.PellaLorEnabled),
							new ColumnInfo(ColumnState.Disabled, ColumnTypeEnum.VIRUSfighterEnabled),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.Username),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.Fullname),
						};
				case DataGridTypeEnum.MultipleSelect:
					return new ColumnInfo[]
						{
							new ColumnInfo(ColumnState.Hidden, ColumnTypeEnum.UniqueID),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.UserType),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.ChooseUserCheckbox),
							new ColumnInfo(ColumnState.Disabled, ColumnTypeEnum.PellaLorEnabled),
							new ColumnInfo(ColumnState.Disabled, ColumnTypeEnum.VIRUSfighterEnabled),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.Username),
							new ColumnInfo(ColumnState.Enabled, ColumnTypeEnum.Fullname),
						};
				default:
					throw new ArgumentException("Unknown DataGridTypeEnum");
			}
		}
		/// <summary>
		/// Returns the index of the column containing the specified type
		/// </summary>
		/// <param name="type">the type index of the column to be returned.</param>
		protected int GetColumnTypeIndex(ColumnTypeEnum type)
		{
			for (int i = 0, end = _columnInfos.Length; i != end; i++)
			{
				if (_columnInfos[i].Type == type)
				{
					return i;
				}
			}
			// Sentinel for "no such column"; the checkbox and radio helpers test for it and then
			// do nothing.
			return int.MinValue;
		}

		/// <summary>
		/// Returns the ColumnState of the column of the specified type
		/// </summary>
		/// <param name="type">the type index of the column to be returned.</param>
		public ColumnState GetColumnState(ColumnTypeEnum type)
		{
			return _columnInfos[GetColumnTypeIndex(type)].State;
		}

		/// <summary>
		/// Sets the ColumnState of the column of the specified type
		/// </summary>
		/// <param name="type">the type index of the column to be returned</param>
		/// <param name="state">the state to be set</param>
		public void SetColumnState(ColumnTypeEnum type, ColumnState state)
		{
			// Writes through the array element, because ColumnInfo is a struct and a copy would
			// not be updated.
			_columnInfos[GetColumnTypeIndex(type)].State = state;
		}

		/// <summary>
		///  Sets/Gets the ColumnState for the PellaLor Enabled column.
		/// </summary>
		public ColumnState FilterColumnState
		{
			get { return GetColumnState(ColumnTypeEnum.PellaLorEnabled); }
			set { SetColumnState(ColumnTypeEnum.PellaLorEnabled, value); }
		}
		/// <summary>
		///  Sets/Gets the ColumnState for the VIRUSfighter Enabled column.
		/// </summary>
		public ColumnState AntivirusColumnState
		{
			get { return GetColumnState(ColumnTypeEnum.VIRUSfighterEnabled); }
			set { SetColumnState(ColumnTypeEnum.VIRUSfighterEnabled, value); }
		}
		/// <summary>
		/// Returns the values of the ticked filter enabled checkboxes.
		/// </summary>
		public List<string> FilterEnabled
		{
			get { return CheckboxEnabled(GetColumnTypeIndex(ColumnTypeEnum.PellaLorEnabled)); }
		}
		/// <summary>
		/// Returns the values of the ticked antivirus enabled checkboxes.
		/// </summary>
		public List<string> AntivirusEnabled
		{
			get { return CheckboxEnabled(GetColumnTypeIndex(ColumnTypeEnum.VIRUSfighterEnabled)); }
		}
		/// <summary>
		/// Get/Sets the enabled radiobutton.
		/// </summary>
		public string RadioButtonEnabled
		{
			get { return GetEnabledRadioButton(GetColumnTypeIndex(ColumnTypeEnum.ChooseUserRadio)); }
			set { SetRadioButtonEnabled(GetColumnTypeIndex(ColumnTypeEnum.ChooseUserRadio), value); }
		}
		/// <summary>
		/// Returns list of unique user IDs in datagrid
		/// </summary>
		public List<Guid> UniqueUserIDs
		{
			get
			{
				DataKeyCollection dkc = base.DataKeys;
				List<Guid> resultlist = new List<Guid>(dkc.Count);
				// Each data key is cast to Guid, so the key field is expected to hold Guid values.
				foreach (Guid l in dkc)
				{
					resultlist.Add(l);
				}
				return resultlist;
			}
		}
		/// <summary>
		/// Returns a list of user domain combinationsin string form where the associated checkbox was clicked
		/// </summary>
		/// <param name="columnNumber">column (checkbox) to find entities where it is ticked</param>
		protected List<string> CheckboxEnabled(int columnNumber)
		{
			List<string> resultlist = new List<string>();
			// int.MinValue means the grid has no column of this type, and the result stays an
			// empty list.
			if (columnNumber != int.MinValue)
			{
				// The cell holding this column sits one position after the column's index in
				// _columnInfos, so the lookup shifts by one before reading Cells.
				columnNumber += 1;
				foreach (DataGridItem dgi in Items)
				{
					CheckBox chk = (CheckBox)dgi.Cells[columnNumber].Controls[0];
					if (chk.Checked)
					{
						resultlist.Add(chk.InputAttributes["value"]);
					}
				}
			}
			return resultlist;
		}

		/// <summary>
		/// Sets a list of user domain combinationsin string form where the associated checkbox should be active
		/// </summary>
		/// <param name="columnNumber">column (checkbox) to find entities where it is ticked</param>
		protected void SetCheckboxEnabled(int columnNumber, List<string> checkboxesToEnable)
		{
			if (columnNumber != int.MinValue)
			{
				columnNumber += 1;
				foreach (DataGridItem dgi in Items)
				{
					CheckBox chk = dgi.Cells[columnNumber].Controls[0] as CheckBox;
					// Only turns boxes on; a box whose value is not in the list keeps its current
					// state.
					foreach (string s in checkboxesToEnable)
					{
						if (chk.InputAttributes["value"] == s)
						{
							chk.Checked = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the enabled radiobutton
		/// </summary>
		/// <param name="columnNumber">column (checkbox) to find entities where it is ticked</param>
		protected string GetEnabledRadioButton(int columnNumber)
		{
			string result = String.Empty;
			if (columnNumber != int.MinValue)
			{
				columnNumber += 1;
				foreach (DataGridItem dgi in Items)
				{
					ExRadioButton rb = (dgi.Cells[columnNumber].Controls[0] as ExRadioButton);
					// Stops at the first checked button. The result stays empty when none is
					// checked or the column is absent.
					if (rb != null && rb.Checked)
					{
						result = rb.InputAttributes["value"];
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sets a list of user domain combinationsin string form where the associated checkbox should be active
		/// </summary>
		/// <param name="columnNumber">column (checkbox) to find entities where it is ticked</param>
		protected void SetRadioButtonEnabled(int columnNumber, string uniqueID)
		{
			if (columnNumber != int.MinValue)
			{
				columnNumber += 1;
				foreach (DataGridItem dgi in Items)
				{
					ExRadioButton chk = dgi.Cells[columnNumber].Controls[0] as ExRadioButton;
					// Only the first button whose value matches is checked; the others are left as
					// they are.
					if (chk != null && chk.InputAttributes["value"] == uniqueID)
					{
						chk.Checked = true;
						break;
					}
				}
			}
		}
		/// <summary>
		/// Creates a column given the subclasses description
		/// </summary>
		protected virtual DataGridColumn CreateColumn(ColumnInfo columnInfo)
		{
			// A Removed column yields no DataGridColumn; CreateColumns skips null and adds nothing
			// for it.
			if (columnInfo.State == ColumnState.Removed) return null;
			switch (columnInfo.Type)
			{
				case ColumnTypeEnum.UniqueID:
					{
						BoundColumn bcol = new BoundColumn();
						// Hidden column; it exists so DataKeyField can be set to UniqueID in
						// CreateColumns.
						bcol.Visible = false;
						bcol.DataField = "UniqueID";
						bcol.HeaderText = "UniqueID";
						return bcol;
					}
				case ColumnTypeEnum.UserType:
					{
						TemplateColumn tc = new TemplateColumn();
						tc.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
						tc.ItemStyle.VerticalAlign = VerticalAlign.Middle;
						tc.ItemStyle.Width = Unit.Pixel(30);
						tc.ItemTemplate = new CTemplateUserTypeColumn();
						return tc;
					}
				case ColumnTypeEnum.ChooseUserRadio:
					{
						TemplateColumn tc = new TemplateColumn();
						tc.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
						tc.ItemStyle.VerticalAlign = VerticalAlign.Middle;
						tc.ItemStyle.Width = Unit.Pixel(30);
						tc.ItemTemplate = new CTemplateChooseUserRadioColumn();
						return tc;
					}
				case ColumnTypeEnum.ChooseUserCheckbox:
					{
						TemplateColumn tc = new TemplateColumn();
						tc.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
						tc.ItemStyle.VerticalAlign = VerticalAlign.Middle;
						tc.ItemStyle.Width = Unit.Pixel(30);
						tc.ItemTemplate = new CTemplateChooseUserCheckBoxColumn();
						return tc;
					}
				case ColumnTypeEnum.PellaLorEnabled:
					TemplateColumn tc2 = CreateImageTemplateColumn(ASPNetHelper.GetSolutionWebImage("pellaloricon.gif"), "PellaLor", new SortColumnEventHandler(OnSortColumnImageClick));
					tc2.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
					tc2.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
					tc2.ItemStyle.VerticalAlign = VerticalAlign.Middle;
					tc2.ItemStyle.Width = Unit.Pixel(30);
					// Passes the column state into the template so the checkboxes are disabled in
					// grids that only display the filter state.
					tc2.ItemTemplate = new CTemplateCheckUserColumn("chkFilter", UserStateEnum.Filter, columnInfo.State == ColumnState.Enabled);
					return tc2;
				case ColumnTypeEnum.VIRUSfighterEnabled:
					TemplateColumn tc3 = CreateImageTemplateColumn(ASPNetHelper.GetSolutionWebImage("virusfightericon.gif"), "VIRUSfighter", new SortColumnEventHandler(OnSortColumnImageClick));
					tc3.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
					tc3.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
					tc3.ItemStyle.VerticalAlign = VerticalAlign.Middle;
					tc3.ItemStyle.Width = Unit.Pixel(30);
					// Passes the column state into the template so the checkboxes are disabled in
					// grids that only display the antivirus state.
					tc3.ItemTemplate = new CTemplateCheckUserColumn("chkAntivirus", UserStateEnum.Antivirus, columnInfo.State == ColumnState.Enabled);
					return tc3;
				case ColumnTypeEnum.Username:
					TemplateColumn tc4 = CreateTextTemplateColumn(DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.Username), SORTABLE_COLUMN_USERNAME, new SortColumnEventHandler(OnSortColumnImageClick));
					tc4.ItemStyle.Wrap = false;
					tc4.ItemStyle.VerticalAlign = VerticalAlign.Middle;
					tc4.ItemTemplate = new CTemplateUsernameColumn();
					return tc4;
				case ColumnTypeEnum.Fullname:
					TemplateColumn tc1 = CreateTextTemplateColumn(DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.FullnameDisplayName), SORTABLE_COLUMN_FULLNAME, new SortColumnEventHandler(OnSortColumnImageClick));
					tc1.ItemStyle.Wrap = false;
					tc1.ItemStyle.VerticalAlign = VerticalAlign.Middle;
					tc1.ItemTemplate = new CTemplateFullnameColumn();
					return tc1;
				case ColumnTypeEnum.MailboxAddresses:
					TemplateColumn tc5 = CreateTextTemplateColumn(DataGridMailboxesTextResources.GetText(LanguageID, DataGridMailboxesTextResources.MailboxAddresses), SORTABLE_COLUMN_PRIMARY_SMTP_ADDRESS, new SortColumnEventHandler(OnSortColumnImageClick));
					tc5.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
					tc5.ItemStyle.VerticalAlign = VerticalAlign.Middle;
					tc5.ItemStyle.Width = Unit.Pixel(250);
					tc5.ItemTemplate = new CTemplateMailboxAddresses();
					return tc5;
				case ColumnTypeEnum.ConfigureButton:
					TemplateColumn cb = new TemplateColumn();
					cb.HeaderText = CommonPhrases.GetText(LanguageID, CommonPhrases.ProductSettings);
					cb.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
					cb.ItemStyle.VerticalAlign = VerticalAlign.Middle;
					cb.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
					// The button is bound to the row's UniqueID and raises ConfigureMailboxClick
					// through OnConfigureMailboxClick.
					cb.ItemTemplate = new CTemplateDataButton<IEnterpriseUser, Guid>(CommonPhrases.GetText(LanguageID, CommonPhrases.Settings), new EventHandler(OnConfigureMailboxClick), "UniqueID");
					return cb;
			}
			return null;
		}
		protected TemplateColumn CreateImageTemplateColumn(string imageUrl)
		{
			TemplateColumn column = new TemplateColumn();
			column.HeaderTemplate = new CImageHeaderTemplate(imageUrl);
			return column;
		}
		protected TemplateColumn CreateImageTemplateColumn(string imageUrl, string sortByColumnName, SortColumnEventHandler handler)
		{
			return CreateImageTemplateColumn(imageUrl, sortByColumnName, handler, false);
		}
		protected TemplateColumn CreateImageTemplateColumn(string imageUrl, string sortByColumnName, SortColumnEventHandler handler, bool defaultSortColumn)
		{
			// Sortable headers register with SortableColumnsDictionary. Otherwise only a static
			// image header is produced.
			if (Sortable)
			{
				SortableColumn result = SortableColumn.CreateImageColumn(imageUrl, string.Empty, sortByColumnName, handler, SortableColumnsDictionary, LanguageID);
				result.DefaultSortColumn = defaultSortColumn;
				return result;
			}
			return CreateImageTemplateColumn(imageUrl);
		}
		protected TemplateColumn CreateTextTemplateColumn(string headerText)
		{
			TemplateColumn template = new TemplateColumn();
			template.HeaderTemplate = new CTextHeaderColumn(headerText);
			return template;
		}
		protected TemplateColumn CreateTextTemplateColumn(string headerText, string sortByColumnName, SortColumnEventHandler handler)
		{
			return CreateTextTemplateColumn(headerText, sortByColumnName, handler, false);
		}
		protected TemplateColumn CreateTextTemplateColumn(string headerText, string sortByColumnName, SortColumnEventHandler handler, bool defaultSortColumn)
		{
			// Same choice as for image headers: a sortable header when Sortable is set, otherwise
			// a plain label.
			if (Sortable)
			{
				SortableColumn result = SortableColumn.CreateTextColumn(headerText, sortByColumnName, handler, SortableColumnsDictionary, LanguageID);
				result.DefaultSortColumn = defaultSortColumn;
				return result;
			}
			return CreateTextTemplateColumn(headerText);
		}

		public override void CreateColumns()
		{
			// Runs before any column is added.
			base.InitializeColumns();
			for (int i = 0, end = _columnInfos.Length; i != end; i++)
			{
				ColumnInfo colInfo = _columnInfos[i];
				DataGridColumn col = CreateColumn(colInfo);
				if (col != null)
				{
					Columns.Add(col);
					// user id as the key
					if (colInfo.Type == ColumnTypeEnum.UniqueID)
					{
						// Makes DataKeys hold each row's UniqueID, which UniqueUserIDs reads back.
						DataKeyField = "UniqueID";
					}
				}
			}
			// Set only after every column has been added.
			_columnsCreated = true;
		}

		/// <summary>
		/// The names the Exchange edition's grid of the wildcard addresses gives the columns of a mailbox's
		/// wildcard addresses, its configure button and its delete button.
		/// </summary>
		protected const ColumnTypeEnum ColumnTypeWildcardAddresses = ColumnTypeEnum.WildcardAddresses;
		protected const ColumnTypeEnum ColumnTypeConfigure = ColumnTypeEnum.ConfigureButton;
		protected const ColumnTypeEnum ColumnTypeDelete = ColumnTypeEnum.DeleteButton;
	}
}
