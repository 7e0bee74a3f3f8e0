/*
 * Renders each bound grid member as a small table showing its machine name, a coordinator marker
 * and an evict image button. On init the repeater installs a private item template that builds
 * each item's controls and attaches data-binding handlers that read the item's client row. Clicks
 * on any evict button are forwarded to subscribers of EvictClusterInstanceClick. Each button
 * carries the row's client ID as its command argument, so a subscriber can tell which member was
 * chosen.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	public sealed class RepeaterGridInstances : Repeater, ISMTPTextSection
	{
		private const string TEXT_SECTION = "SMTPRepeaterGridInstances";
		private const int TextIDMachineName = 0;
		private const int TextIDCoordinator = 1;
		private const int TextIDEvictFromGrid = 2;
		private const int TextIDStatus = 3;

		/// <summary>
		/// Entries are indexed by the TextID constants above and serve as fallback text, so their
		/// order must match those constants.
		/// </summary>
		private static readonly string[] TEXT = new string[] 
			{
				"Machine name", 
				"Coordinator", 
				"Evict from grid",
				"Status"
			};

		public RepeaterGridInstances()
		{
			_languageID = 2057;
		}

		private int _languageID;
		public int LanguageID
		{
			set	{	_languageID = value; }
			get	{	return _languageID;	}
		}

		protected override void OnInit(EventArgs e)
		{
			// The template is set before the base Init so it exists when the repeater rebuilds its
			// items, including on postback, where the rebuilt buttons must be present for their
			// click events to be raised.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			CreateTemplates();
		}

		private void CreateTemplates()
		{
			this.ItemTemplate = new CTemplateClusterInstance(this, 
				new EventHandler(OnButtonClick));
		}

		private string GetText(int textID)
		{
			// The resource lookup receives the array entry as its fallback, so a textID outside 0
			// to 3 throws before any lookup happens.
			return TextResource.GetText(this.LanguageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		private void OnButtonClick(object sender, EventArgs e)
		{
			// With no subscribers, clicks are silently ignored.
			if (_evtClusterInstanceClick != null)
			{
				_evtClusterInstanceClick(sender, e);
			}
		}

		private EventHandler _evtClusterInstanceClick;
		/// <summary>
		/// Subscriptions are combined into and removed from the private delegate that OnButtonClick
		/// invokes.
		/// </summary>
		public event EventHandler EvictClusterInstanceClick
		{
			add
			{
				_evtClusterInstanceClick = (EventHandler) 
					Delegate.Combine(_evtClusterInstanceClick, value);
			}
			remove
			{
				_evtClusterInstanceClick = (EventHandler) 
					Delegate.Remove(_evtClusterInstanceClick, value);
			}
		}

		#region Templates
		private class CTemplateClusterInstance : ITemplate
		{
			private RepeaterGridInstances _parent;
			private EventHandler _evtHandler;
			public CTemplateClusterInstance(RepeaterGridInstances parent, 
				EventHandler evtHandler)
			{
				_parent = parent;
				_evtHandler = evtHandler;
			}

			public void InstantiateIn(Control container)
			{
				Label lblMachineName = new Label();
				lblMachineName.DataBinding += 
					new EventHandler(lblMachineName_DataBinding);
				LiteralControl litCoordinator = new LiteralControl();
				litCoordinator.DataBinding += 
					new EventHandler(litCoordinator_DataBinding);
				ExImageButton btnEvictClusterInstance = new ExImageButton();
				btnEvictClusterInstance.Text = _parent.GetText(
					TextIDEvictFromGrid);
				btnEvictClusterInstance.DataBinding += 
					new EventHandler(_btnEvictClusterInstance_DataBinding);
				// Every item's button shares the same handler, so only the sender and its
				// CommandArgument distinguish which item was clicked.
				if(_evtHandler!=null)	btnEvictClusterInstance.Click += _evtHandler;

				// Build Control
				container.Controls.Add(new LiteralControl(
					@"<table cellpadding=""0"" cellspacing=""4"" style=""border-width:0px;"">"+
					"<tr><td style=\"font-weight:bold;\">"));
				container.Controls.Add(new LiteralControl(_parent.GetText(
					TextIDMachineName)+":"));
				container.Controls.Add(new LiteralControl("</td><td>"));
				container.Controls.Add(lblMachineName);
				container.Controls.Add(new LiteralControl(
					"</td></tr><tr><td style=\"font-weight:bold;\">"));			
				container.Controls.Add(new LiteralControl(_parent.GetText(
					TextIDCoordinator)+":"));			
				container.Controls.Add(new LiteralControl("</td><td>"));
				container.Controls.Add(litCoordinator);
				container.Controls.Add(new LiteralControl(
					"</td></tr><tr><td>&nbsp;</td><td>"));
				container.Controls.Add(btnEvictClusterInstance);
				container.Controls.Add(new LiteralControl("</td></tr></table>"));
			}

			private void lblMachineName_DataBinding(object sender, EventArgs e)
			{
				Label lblJid = sender as Label;
				RepeaterItem container= lblJid.NamingContainer as RepeaterItem;
				// The repeater's data source must yield ClientRow items, since each binding
				// handler reads their fields directly.
				DistributedServerConfiguration.ClientRow row = container.DataItem as DistributedServerConfiguration.ClientRow;
				lblJid.Text = row.name;
				// An empty name is replaced by an italicised common phrase, which the label
				// renders as markup.
				if(lblJid.Text.Length==0)
				{	lblJid.Text = string.Format("<i>{0}</i>", 
					Common.Resources.Text.CommonPhrases.GetText(_parent.LanguageID, 23));
				}
			}

			private void litCoordinator_DataBinding(object sender, EventArgs e)
			{
				LiteralControl litStatus = sender as LiteralControl;
				RepeaterItem container= litStatus.NamingContainer as RepeaterItem;
				DistributedServerConfiguration.ClientRow row = container.DataItem as DistributedServerConfiguration.ClientRow;
				// The row is the coordinator when its client ID equals the server ID in the first
				// row of the cached cluster configuration's server table, which is read again for
				// every item bound.
				bool isServer = (row.clientID == (((DataTable) ((DistributedServerConfiguration) CacheManager.GetClusterConfiguration(true).ServerConfiguration).Server).Rows[0] as DistributedServerConfiguration.ServerRow).serverID);

				if(isServer)
				{						
					// Coordinator rows show the coordinator caption, and all other rows show
					// nothing in this cell.
					litStatus.Text = _parent.GetText(TextIDCoordinator);
				}
				else 
				{	litStatus.Text = string.Empty;
				}
			}

			private void _btnEvictClusterInstance_DataBinding(object sender, EventArgs e)
			{
				ExImageButton _btnEvt = sender as ExImageButton;
				RepeaterItem container= _btnEvt.NamingContainer as RepeaterItem;
				DistributedServerConfiguration.ClientRow row = container.DataItem as DistributedServerConfiguration.ClientRow;
				// The client ID travels as text, so a click handler must parse it back from the
				// sender's CommandArgument.
				_btnEvt.CommandArgument = row.clientID.ToString();
			}
		}
		#endregion
	}
}
