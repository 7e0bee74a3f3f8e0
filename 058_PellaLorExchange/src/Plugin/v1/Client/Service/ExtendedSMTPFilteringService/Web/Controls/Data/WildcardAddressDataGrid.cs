/*
 * Shows mailboxes that have wildcard address patterns in an administration grid, and turns row
 * button clicks into events that carry the mailbox's unique ID. The fixed column list from
 * GetColumnInfos is handed to the base constructor. CreateColumn builds the wildcard-address and
 * delete columns itself and leaves every other column to the base grid. Configure clicks arrive
 * through the base grid's ConfigureMailboxClick; delete clicks arrive through the delete column
 * built here.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
	/// <summary>Provides a DataGrid that can be used to show wildcard address mailboxes.</summary>
	public sealed class WildcardAddressDataGrid : PellaLor.Enterprise.Administration.Controls.Data.DataGridMailboxesBase
	{
		internal delegate void WildcardAddressEvent(Guid uniqueUserID);

		/// <summary>
		/// Raised with the Guid parsed from the clicked button; a click does nothing when no
		/// handler is attached.
		/// </summary>
		internal event WildcardAddressEvent ConfigureWildcardAddress;
		internal event WildcardAddressEvent DeleteWildcardAddress;


		/// <summary>
		/// Only the select-check column starts hidden; full name, unique ID and the wildcard,
		/// configure and delete columns are mandatory visible.
		/// </summary>
		private static ColumnInfo[] GetColumnInfos()
		{
			ColumnInfo[] columnInfos = new ColumnInfo[]
			{
				new ColumnInfo(
					ExDataGrid.ColumnState.VisibleDefaultHidden,
					ColumnTypeEnum.SelectCheck),
				new ColumnInfo(
					ExDataGrid.ColumnState.MandatoryVisible,
					ColumnTypeEnum.FullName),
				new ColumnInfo(
					ExDataGrid.ColumnState.VisibleDefaultVisible,
					ColumnTypeEnum.OrganizationalUnit),
				new ColumnInfo(
					ExDataGrid.ColumnState.VisibleDefaultVisible,
					ColumnTypeEnum.PrimaryMail),
				new ColumnInfo(
					ExDataGrid.ColumnState.MandatoryVisible,
					ColumnTypeEnum.UniqueID),
				new ColumnInfo(
					ExDataGrid.ColumnState.MandatoryVisible,
					ColumnTypeWildcardAddresses),
				new ColumnInfo(
					ExDataGrid.ColumnState.MandatoryVisible,
					ColumnTypeConfigure),
				new ColumnInfo(
					ExDataGrid.ColumnState.MandatoryVisible,
					ColumnTypeDelete),
			};
			return (columnInfos);
		}


		protected override System.Web.UI.WebControls.DataGridColumn CreateColumn(PellaLor.Enterprise.Administration.Controls.Data.DataGridMailboxesBase.ColumnInfo columnInfo)
		{
			// Mandatory hidden columns skip the custom cases below and are always built by the
			// base grid.
			if (columnInfo.State == ExDataGrid.ColumnState.MandatoryHidden)
			{
				return (base.CreateColumn(columnInfo));
			}
			switch (columnInfo.Type)
			{
				case ColumnTypeWildcardAddresses:
					// The header is the second entry of the service's tab-title list, so it
					// follows the current language.
					System.Web.UI.WebControls.TemplateColumn tc1 = base.CreateTextTemplateColumn(
						ExtendedSMTPFilteringTextResource.GetMultipleEntryText(
							this.LanguageID,
							ExtendedSMTPFilteringTextResource.TextIDTabAreas)[1]);
					tc1.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
					tc1.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
					tc1.ItemStyle.Width = System.Web.UI.WebControls.Unit.Pixel(30);
					// Cell content comes from CTemplateWildcardAddresses, which renders the row's
					// patterns during data binding.
					tc1.ItemTemplate = new CTemplateWildcardAddresses(this);

					return (tc1);

				case ColumnTypeDelete:
					System.Web.UI.WebControls.TemplateColumn tc2 = base.CreateImageTemplateColumn(
						ASPNetHelper.GetSolutionWebImage("garbage_16x16.png"));
					tc2.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
					tc2.HeaderStyle.Wrap = false;
					tc2.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
					tc2.ItemStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
					// The button template is given OnDeleteWildcardAddress as its click handler
					// and the UniqueID field name; its caption comes from the shared common
					// phrases.
					tc2.ItemTemplate =
						new ExDataGrid.CTemplateDataButton<PellaLor.Enterprise.UserDirectory.IEnterpriseUser, Guid>(
							PellaLor.Common.Resources.Text.CommonPhrases.GetText(
								this.LanguageID,
								61),
							new EventHandler(this.OnDeleteWildcardAddress),
							"UniqueID");

					return (tc2);
			}
			return (base.CreateColumn(columnInfo));
		}

		public WildcardAddressDataGrid()
			: base(GetColumnInfos(), false)
		{
			// Configure clicks come through the base grid's event rather than through a column
			// built in this class.
			this.ConfigureMailboxClick += new EventHandler(OnConfigureWildcardAddress);
		}


		void OnDeleteWildcardAddress(object sender, EventArgs args)
		{
			if (this.DeleteWildcardAddress != null)
			{
				ExImageButton button = sender as ExImageButton;
				// CommandArgument must hold a Guid string, because the Guid constructor throws
				// FormatException for any other text.
				this.DeleteWildcardAddress(new Guid(button.CommandArgument));
			}
		}

		void OnConfigureWildcardAddress(object sender, EventArgs args)
		{
			if (this.ConfigureWildcardAddress != null)
			{
				ExImageButton button = sender as ExImageButton;
				this.ConfigureWildcardAddress(new Guid(button.CommandArgument));
			}
		}



		/// <summary>
		/// Item template for the wildcard column; each cell gets one Literal whose text is filled
		/// when the row is data-bound.
		/// </summary>
		private sealed class CTemplateWildcardAddresses : System.Web.UI.ITemplate
		{
			private readonly WildcardAddressDataGrid _parent;

			public CTemplateWildcardAddresses(WildcardAddressDataGrid parent)
			{
				this._parent = parent;
			}

			public void InstantiateIn(System.Web.UI.Control container)
			{
				System.Web.UI.WebControls.Literal lbl = new System.Web.UI.WebControls.Literal();
				lbl.DataBinding += new EventHandler(lbl_DataBinding);
				container.Controls.Add(lbl);
			}

			private void lbl_DataBinding(object sender, EventArgs e)
			{
				System.Web.UI.WebControls.Literal lbl = sender as System.Web.UI.WebControls.Literal;
				System.Web.UI.WebControls.DataGridItem container = lbl.NamingContainer as System.Web.UI.WebControls.DataGridItem;
				// The row's data item is read as a WildcardAddressInfoDataEntry, and its pattern
				// list is what the cell shows.
				WildcardAddressInfoList.WildcardAddressInfoDataEntry dataEntry = ExDataGrid.GetObject<WildcardAddressInfoList.WildcardAddressInfoDataEntry>(container);

				List<string> wildcardEmailAddresses = dataEntry.WildcardAddressInfo.WildcardEmailAddresses;
				int count = wildcardEmailAddresses.Count;

				// A mailbox with no patterns leaves the Literal empty, so its cell stays blank.
				if (count != 0)
				{
					lbl.Text = "<span style=\"white-space:nowrap;\">";
					// Patterns go into the cell HTML-encoded, one per line via br; the span keeps a
					// single pattern from wrapping.
					for (int index = 0; index != count; index++)
					{
						if (index != 0)
						{
							lbl.Text += "<br/>";
						}
						lbl.Text += System.Web.HttpUtility.HtmlEncode(wildcardEmailAddresses[index]);
					}
					lbl.Text += "</span>";
				}
			}
		}
	}
}
