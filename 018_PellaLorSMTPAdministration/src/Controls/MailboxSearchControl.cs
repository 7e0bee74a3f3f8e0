/*
 * Provides the mailbox search panel on top of BaseSearchControl. It supplies the localized title,
 * the choose-button text and the three search-field labels, and answers searches from the cached
 * user list. PerformSearch takes the users of one usergroup from CacheManager. It runs that list's
 * own search with the chosen field index, match mode and criteria, then wraps the matching users
 * in a new PluginUserList. The choose button is hidden and Choose does nothing, so the control
 * only lists results.
 */
namespace PellaLor.SMTP.Administration.Controls {
	using System;
	using System.Security.Permissions;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using PellaLor.Common;
	using PellaLor.Common.Plugin.v1.UserDirectory;
	using PellaLor.Common.Web;
	using PellaLor.Common.Web.Controls;
	using PellaLor.SMTP.Resources.Text;
	using PellaLor.Common.Resources.Text;
	using PellaLor.SMTP.Administration.Resources.Text;

	public sealed class MailboxSearchControl : BaseSearchControl {

		public  MailboxSearchControl()	{}

		public override string Title {
			get {
				// A title stored in ViewState wins; when none was set the as-cast yields null, and
				// the localized "search mailbox" text is used for the current LanguageID.
				string title = ViewState["Title"] as string;
				if(title != null) {
					return title;
				}

				return MailboxSearchControlTextResource.GetText(base.LanguageID, MailboxSearchControlTextResource.TextIDSearchMailbox);
			}

			set {
				ViewState["Title"] = value;
			}
		}

		protected override bool ShowTitle { get { return true; } }

		protected override string ExpandIconUrl { get { return "images/navigate_open.png"; } }
		protected override string CollapseIconUrl { get { return "images/navigate_close.png"; } }

		protected override string ChooseButtonText {
			get {
				return MailboxSearchControlTextResource.GetText(base.LanguageID, MailboxSearchControlTextResource.TextIDAddMailbox);
			}
		}
		/// <summary>
		/// Hidden, matching the empty Choose below, so picking a result triggers no action from
		/// this control.
		/// </summary>
		protected override bool ShowChooseButton { get { return false; } }

		protected override string[] SearchInFields {
			get {
				// A new array is built on every read, so the labels always follow the current
				// LanguageID; the order is username, e-mail addresses, full name.
				return new string[] {MailboxSearchControlTextResource.GetText(base.LanguageID, MailboxSearchControlTextResource.TextIDUsername),
										MailboxSearchControlTextResource.GetText(base.LanguageID, MailboxSearchControlTextResource.TextIDEmailAddresses),
										MailboxSearchControlTextResource.GetText(base.LanguageID, MailboxSearchControlTextResource.TextIDFullName)};
			}
		}

		protected override void Choose() {
		}

		protected override PluginUserList PerformSearch(int searchInFieldIndex, WhereFieldEnum whereField, string criteria, Guid usergroupID) {
			PluginUserList users = CacheManager.GetUserList(true).GetUsergroupUsers(usergroupID);
			// The plugin list's search takes the match mode as a byte, hence the cast from
			// WhereFieldEnum.
			IPluginUser[] res = users.PerformSearch(searchInFieldIndex, (byte)whereField, criteria, true);
			// The returned array is wrapped in a fresh list, leaving the cached usergroup list as
			// it was.
			PluginUserList retVal = new PluginUserList(res);

			return retVal;
		}
	}
}
