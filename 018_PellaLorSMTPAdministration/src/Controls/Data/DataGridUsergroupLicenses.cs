/*
 * Shows usergroup license data in a seven-column grid: usergroup link, status flag, type icon,
 * mailbox count, valid from, valid to and expires in. CreateColumns builds the columns once,
 * giving each a template whose DataBinding handler reads the row's LicenseData and, for most
 * columns, its first product key. DataBind lets the base grid bind first and then walks the rows,
 * alternating two CSS classes per usergroup and blanking repeated names. GetPropertyValue turns
 * Guid values into usergroup names, and AlternateLines swaps list entries in pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using DataGrid = PellaLor.Common.Web.Controls.Data.DataGrid;
using PellaLor.Common.Web.Controls.Resources.Text;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.License;
using System.Web.UI;
using System.Web.UI.WebControls;
using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// DataGrid displaying all the licenses of the usergroups.
	/// </summary>
	public sealed class DataGridUsergroupLicenses : DataGrid
	{
		/// <summary>
		/// The grid as the pages create it: every one of its 7 columns shown.
		/// </summary>
		public DataGridUsergroupLicenses()
			: base(new ColumnState[] { ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED })
		{
		}

		#region GetPropertyValue() method
		/// <summary>
		/// Takes the value the base grid reads for a property and, when it is a Guid, returns the
		/// Name of the usergroup with that ID from the cached usergroup list; any other value is
		/// returned unchanged.
		/// </summary>
		protected override object GetPropertyValue(PropertyInfo pinfo, object dataObject)
		{
			object obj = base.GetPropertyValue(pinfo, dataObject);

			if (obj is Guid)
			{
				// We need to get the name instead of the GUID for a usergroup
				return CacheManager.GetUsergroups(true).GetUsergroup((Guid)obj).Name;
			}

			return obj;
		}
		#endregion // GetPropertyValue() method

		#region CreateColumns() method
		/// <summary>
		/// Creates the columns of the DataGrid.
		/// </summary>
		public override void CreateColumns()
		{
			// Columns are built once per instance, because the flag is set only after the last
			// column is added.
			if (_columnsCreated)
				return;

			InitializeColumns();
			// DataBind later sets each row's class by usergroup, overriding the classes the base
			// binding gives.
			AlternatingItemStyle.CssClass = "DataGridNormalRow";

			// i walks _columnStates in column order and is advanced for every column, shown or
			// not, so index 4 belongs to Valid From even when earlier columns are inactive.
			int i = 0;

			// Usergroup
			if (_columnStates[i++] != ColumnState.Inactive)
			{
				SortableColumn sortableColumn;

				// Sorts on the UsergroupID property; header texts come from
				// DataGridProductKeysTextResources indexes 0 to 6 in column order.
				sortableColumn = new SortableColumn(
					DataGridProductKeysTextResources.GetText(LanguageID, 0),
					"UsergroupID",
					new SortColumnEventHandler(OnSortColumnImageClick),
					SortableColumnsDictionary,
					LanguageID);

				// Only this column is flagged as the default sort column.
				sortableColumn.DefaultSortColumn = true;

				sortableColumn.HeaderStyle.Wrap = false;
				sortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				sortableColumn.ItemStyle.Wrap = false;
				sortableColumn.ItemTemplate = new CTemplateUsergroupNameLinkColumn();
				Columns.Add(sortableColumn);
			}

			// Status
			if (_columnStates[i++] != ColumnState.Inactive)
			{
				TemplateColumn templateColumn = new TemplateColumn();

				templateColumn.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 1);
				templateColumn.HeaderStyle.Wrap = false;
				templateColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
				templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				// Text indexes 7, 8 and 9 become the in-use, reserved and expired alternate texts
				// of the status flag.
				templateColumn.ItemTemplate = new CTemplateStatusColumn(
					DataGridProductKeysTextResources.GetText(LanguageID, 7),
					DataGridProductKeysTextResources.GetText(LanguageID, 8),
					DataGridProductKeysTextResources.GetText(LanguageID, 9));
				Columns.Add(templateColumn);
			}

			// Type
			if (_columnStates[i++] != ColumnState.Inactive)
			{
				TemplateColumn templateColumn = new TemplateColumn();

				templateColumn.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 2);
				templateColumn.HeaderStyle.Wrap = false;
				templateColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
				templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
				templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				templateColumn.ItemTemplate = new CTemplateTypeColumn();
				Columns.Add(templateColumn);
			}

			// Mailboxes
			if (_columnStates[i++] != ColumnState.Inactive)
			{
				TemplateColumn templateColumn = new TemplateColumn();

				templateColumn.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 3);
				templateColumn.HeaderStyle.Wrap = false;
				templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				// The language ID is kept so the disabled-license text can be looked up when the
				// row is bound.
				templateColumn.ItemTemplate = new CTemplateMailboxCountColumn(LanguageID);
				Columns.Add(templateColumn);
			}

			// Valid From
			if (_columnStates[i++] != ColumnState.Inactive)
			{
				SortableColumn sortableColumn;

				sortableColumn = new SortableColumn(
					DataGridProductKeysTextResources.GetText(LanguageID, 4),
					"ValidFrom",
					new SortColumnEventHandler(OnSortColumnImageClick),
					SortableColumnsDictionary,
					LanguageID);

				sortableColumn.HeaderStyle.Wrap = false;
				// Valid From, Valid To and Expires In share one template class; the enum value
				// picks which value is shown, and text index 10 is the format used for Expires In.
				sortableColumn.ItemTemplate = new CTemplateValidDateColumn(
					CTemplateValidDateColumn.ValidDateTypeColumnEnum.ValidFrom,
					DataGridProductKeysTextResources.GetText(LanguageID, 10));

				sortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				sortableColumn.ItemStyle.Wrap = false;
				Columns.Add(sortableColumn);
			}

			// Valid To

			if (_columnStates[i++] != ColumnState.Inactive)
			{
				SortableColumn sortableColumn;

				sortableColumn = new SortableColumn(
					DataGridProductKeysTextResources.GetText(LanguageID, 5),
					"ValidTo",
					new SortColumnEventHandler(OnSortColumnImageClick),
					SortableColumnsDictionary,
					LanguageID);

				sortableColumn.HeaderStyle.Wrap = false;
				sortableColumn.ItemTemplate = new CTemplateValidDateColumn(
					CTemplateValidDateColumn.ValidDateTypeColumnEnum.ValidTo,
					DataGridProductKeysTextResources.GetText(LanguageID, 10));

				sortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				sortableColumn.ItemStyle.Wrap = false;
				Columns.Add(sortableColumn);
			}

			// Expires In
			if (_columnStates[i++] != ColumnState.Inactive)
			{
				SortableColumn sortableColumn;

				sortableColumn = new SortableColumn(
					DataGridProductKeysTextResources.GetText(LanguageID, 6),
					"ExpiresIn",
					new SortColumnEventHandler(OnSortColumnImageClick),
					SortableColumnsDictionary,
					LanguageID);

				sortableColumn.HeaderStyle.Wrap = false;
				sortableColumn.ItemTemplate = new CTemplateValidDateColumn(
					CTemplateValidDateColumn.ValidDateTypeColumnEnum.ExpiresIn,
					DataGridProductKeysTextResources.GetText(LanguageID, 10));

				sortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				sortableColumn.ItemStyle.Wrap = false;
				Columns.Add(sortableColumn);
			}

			_columnsCreated = true;
		}
		#endregion // CreateColumns() method

		#region DataBind() method
		/// <summary>
		/// Binds the data from a <see cref="DataSet" /> to the <see cref="DataGridUsergroupLicenses" />.
		/// </summary>
		public override void DataBind()
		{
			// Call the base DataBind method. This will generate the datagrid
			base.DataBind();

			// The base DataBind method already colored the normal lines
			// This method only has to look at the already defined lines and override it where needed
			string prevUsergroupName = string.Empty;

			// prevRowType starts on the second class so that the first usergroup toggles to the
			// first class.
			string rowType1 = "DataGridNormalRow";
			string rowType2 = "DataGridAlternateRow";
			string prevRowType = rowType2;

			// Example with names A, A, B: the rows get DataGridNormalRow, then DataGridNormalRow
			// with the name emptied, then DataGridAlternateRow.
			foreach (DataGridItem dataGridItem in Items)
			{
				// Only the first control of the cell at index 1 is checked; rows where it is not a
				// Literal keep the class the base binding gave them.
				Control control = dataGridItem.Cells[1].Controls[0];

				// Find the TemplateColumn and look at its cell content, colour the whole row.
				if ((control != null) && (control is Literal))
				{
					string usergroupName = (control as Literal).Text;

					if (prevUsergroupName != usergroupName)
					{
						prevRowType = (prevRowType == rowType1) ? rowType2 : rowType1;
						dataGridItem.CssClass = prevRowType;
						prevUsergroupName = usergroupName;
					}
					else
					{
						// A repeated name is blanked so it shows only on the first row of its
						// group, and the row keeps the group's class.
						dataGridItem.Cells[1].Text = "";
						dataGridItem.CssClass = prevRowType;
					}
				} // if
			} // foreach
		}
		#endregion // DataBind() method

		#region AlternateLines() method
		/// <summary>
		/// Swaps the two adjacent entries at n with the two at m + Step, so entries move as pairs.
		/// For n = 2, m = 4 and Step = 1, entries 2 and 3 trade places with entries 5 and 6.
		/// </summary>
		protected override void AlternateLines(IList list, int n, int m)
		{
			object o = list[n];

			list[n] = list[m + Step];
			list[m + Step] = o;

			o = list[n + 1];
			list[n + 1] = list[m + Step + 1];
			list[m + Step + 1] = o;
		}
		#endregion // AlternateLines() method

		#region class CTemplateStatusColumn
		/// <summary>
		/// Template for the status column: an image whose flag and alternate text are chosen when
		/// the row is bound.
		/// </summary>
		private sealed class CTemplateStatusColumn : CDataGridTemplate
		{
			#region Constructors
			public CTemplateStatusColumn(string altInUse, string altReservedForFutureUse, string altExpired)
			{
				_altInUse = altInUse;
				_altReservedForFutureUse = altReservedForFutureUse;
				_altExpired = altExpired;
			}
			#endregion // Constructors

			#region Public methods
			/// <summary>
			/// Called when the control should instantiate its children.
			/// </summary>
			/// <param name="container">The targeted container for this control.</param>
			public override void InstantiateIn(Control container)
			{
				Image img = new Image();
				img.ImageAlign = ImageAlign.Middle;
				img.Style["padding"] = "1px";
				img.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(img);
			}
			#endregion // Public methods

			#region Event handling
			public void OnDataBinding(object sender, EventArgs e)
			{
				Image img = sender as Image;
				DataGridItem dgi = img.NamingContainer as DataGridItem;
				LicenseData ld = dgi.DataItem as LicenseData;

				// Rows with any disabled license type get no flag and are shrunk to zero size;
				// otherwise the first product key decides the flag.
				if (!ld.IsAnyLicenseTypeDisabled)
				{
					LicenseData.ProductKeyData pk = ld.ProductKeys[0];

					// The checks run in order against DateTime.UtcNow. A start after now gives
					// yellow (reserved) and an end before now gives red (expired). A key in use
					// gives green, and any other key also gets the red expired flag.
					if (pk.ValidFrom > DateTime.UtcNow)
					{
						img.ImageUrl = "/images/flag_yellow.gif";
						img.AlternateText = _altReservedForFutureUse;
					}
					else if (pk.ValidTo < DateTime.UtcNow)
					{
						img.ImageUrl = "/images/flag_red.gif";
						img.AlternateText = _altExpired;
					}
					else if (pk.InUse)
					{
						img.ImageUrl = "/images/flag_green.gif";
						img.AlternateText = _altInUse;
					}
					else
					{
						img.ImageUrl = "/images/flag_red.gif";
						img.AlternateText = _altExpired;
					}
				}
				else
				{
					// Hide the image if this license key is disabled
					img.Height = 0;
					img.Width = 0;
				}
			}
			#endregion // Event handling

			#region Data members
			private string _altInUse;
			private string _altReservedForFutureUse;
			private string _altExpired;
			#endregion // Data members
		}
		#endregion // class CTemplateStatusColumn

		#region class CTemplateUsergroupNameLinkColumn
		/// <summary>
		/// Template for the usergroup column: a Literal that becomes a link to the hosted
		/// product-keys page for the row's usergroup.
		/// </summary>
		private sealed class CTemplateUsergroupNameLinkColumn : ITemplate
		{
			#region Public methods
			/// <summary>
			/// Called when the control should instantiate its children.
			/// </summary>
			/// <param name="container">The targeted container for this control.</param>
			public void InstantiateIn(Control container)
			{
				Literal literal = new Literal();
				literal.DataBinding += new EventHandler(lit_DataBinding);
				container.Controls.Add(literal);
			}
			#endregion // Public methods

			#region Event handling
			private void lit_DataBinding(object sender, EventArgs e)
			{
				Literal literal = sender as Literal;
				DataGridItem dgi = literal.NamingContainer as DataGridItem;
				LicenseData pkd = dgi.DataItem as LicenseData;

				// Looks up the usergroup by the UsergroupID in the license's extended properties;
				// when none is found, the cell stays empty.
				IUsergroup usergroup = CacheManager.GetUsergroups(false).GetUsergroup(pkd.ExtendedProperties.UsergroupID);

				if (usergroup != null)
				{
					string htmlText;
					// Yields a link such as AdministrationProductKeysHosted.aspx?ug= followed by
					// the usergroup ID, with the HTML-encoded name as link text so any markup in a
					// name shows as text.
					htmlText = string.Format("<a href=\"/Hosted/AdministrationProductKeysHosted.aspx?{0}={1}\">{2}</a>",
						"ug", usergroup.UsergroupID.ToString(), Functions.HtmlEncode(usergroup.Name));
					literal.Text = htmlText;
				}
			}
			#endregion // Event handling
		}
		#endregion // class CTemplateUsergroupNameLinkColumn

		#region class CTemplateMailboxCountColumn
		/// <summary>
		/// Template for the mailboxes column; it keeps the language ID for its one localized text.
		/// </summary>
		private sealed class CTemplateMailboxCountColumn : ITemplate
		{
			#region Constructors
			public CTemplateMailboxCountColumn(int languageID)
			{
				_languageID = languageID;
			}
			#endregion // Constructors

			#region Public methods
			/// <summary>
			/// Called when the control should instantiate its children.
			/// </summary>
			/// <param name="container">The targeted container for this control.</param>
			public void InstantiateIn(Control container)
			{
				Literal literal = new Literal();
				literal.DataBinding += new EventHandler(lit_DataBinding);
				container.Controls.Add(literal);
			}
			#endregion // Public methods

			#region Event handling
			private void lit_DataBinding(object sender, EventArgs e)
			{
				Literal literal = sender as Literal;
				DataGridItem dgi = literal.NamingContainer as DataGridItem;
				LicenseData pkd = dgi.DataItem as LicenseData;

				// Disabled licenses show StatisticsTextResource text 6 in bold red instead of a
				// count; others show the Mailboxes value of the first product key.
				if (pkd.IsAnyLicenseTypeDisabled)
				{
					literal.Text = string.Format("<font color=\"red\"><b>{0}</b></font>", 
						StatisticsTextResource.GetText(_languageID, 6));
				}
				else
				{
					literal.Text = Convert.ToString(pkd.ProductKeys[0].Mailboxes);
				}
			}
			#endregion // Event handling
			#region Data members
			private int _languageID;
			#endregion // Data members
		}
		#endregion // class CTemplateMailboxCountColumn

		#region class CTemplateTypeColumn
		/// <summary>
		/// Template for the type column: an icon chosen from the flag bits of the first product
		/// key's type.
		/// </summary>
		private sealed class CTemplateTypeColumn : CDataGridTemplate
		{
			#region Public methods
			/// <summary>
			/// Called when the control should instantiate its children.
			/// </summary>
			/// <param name="container">The targeted container for this control.</param>
			public override void InstantiateIn(Control container)
			{
				Image img = new Image();
				img.ImageAlign = ImageAlign.Middle;
				img.Style["padding"] = "1px";
				img.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(img);
			}
			#endregion // Public methods

			#region Event handling
			public void OnDataBinding(object sender, EventArgs e)
			{
				Image img = sender as Image;
				DataGridItem dgi = img.NamingContainer as DataGridItem;
				LicenseData ld = dgi.DataItem as LicenseData;
				LicenseKeyTypeEnum pkt = ld.ProductKeys[0].KeyType;

				// Both tests are bit masks, so a key with the gateway flag gets the gateway icon
				// even if it also has the VIRUSfighter flag, and a key with neither flag gets no
				// image URL.
				if ((pkt & SMTPLicenseKeyTypeEnum.SMTPGatewayServer) == SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
				{
					img.ImageUrl = "images/PellaLorIcon.gif";
					return;
				}
				if ((pkt & SMTPLicenseKeyTypeEnum.VIRUSfighterServer) == SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
					img.ImageUrl = "images/VIRUSfighterIcon.gif";
			}
			#endregion // Event handling
		}
		#endregion // class CTemplateTypeColumn

		#region class CTemplateValidDateColumn
		/// <summary>
		/// Template shared by the three date columns, where _type chooses which license value one
		/// instance writes.
		/// </summary>
		private sealed class CTemplateValidDateColumn : CDataGridTemplate
		{
			#region Enums
			internal enum ValidDateTypeColumnEnum : byte
			{
				ValidFrom = 0,
				ValidTo = 1,
				ExpiresIn = 2,
			}
			#endregion // Enums

			#region Constructors
			public CTemplateValidDateColumn(ValidDateTypeColumnEnum type, string expiresInTxt)
			{
				_type = type;
				_expiresInTxt = expiresInTxt;
			}
			#endregion // Constructors

			#region Public methods
			/// <summary>
			/// Called when the control should instantiate its children.
			/// </summary>
			/// <param name="container">The targeted container for this control.</param>
			public override void InstantiateIn(Control container)
			{
				Literal literal = new Literal();
				literal.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(literal);
			}
			#endregion // Public methods

			#region Event handling
			public void OnDataBinding(object sender, EventArgs e)
			{
				Literal literal = sender as Literal;
				DataGridItem dgi = literal.NamingContainer as DataGridItem;
				LicenseData ld = dgi.DataItem as LicenseData;

				// Nothing is written for a license with a disabled type or a null first product
				// key; the dates themselves come from the license, not from that key.
				if (!ld.IsAnyLicenseTypeDisabled)
				{
					LicenseData.ProductKeyData pk = ld.ProductKeys[0];

					if (pk != null)
					{
						if (_type == ValidDateTypeColumnEnum.ValidFrom)
						{
							// Converted to the server's local time and written as year-month-day
							// and 24-hour hours:minutes.
							literal.Text = ld.ValidFrom.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
						}
						else if (_type == ValidDateTypeColumnEnum.ValidTo)
						{
							literal.Text = ld.ValidTo.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
						}
						else if (_type == ValidDateTypeColumnEnum.ExpiresIn)
						{
							// _expiresInTxt is a format string whose {0} receives ld.ExpiresIn.
							literal.Text = string.Format(_expiresInTxt, ld.ExpiresIn);
						}
					}
				}
			}
			#endregion // Event handling

			#region Data members
			/// <summary>
			/// Set once in the constructor; one instance serves every row of its column.
			/// </summary>
			private ValidDateTypeColumnEnum _type;
			private string _expiresInTxt;
			#endregion // Data members
		}
		#endregion // class CTemplateValidDateColumn
	}
}
