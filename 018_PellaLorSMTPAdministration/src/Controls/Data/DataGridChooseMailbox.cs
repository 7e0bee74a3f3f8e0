/*
 * A mailbox data grid whose only behaviour is passing the ChoosePermission grid type to
 * DataGridMailboxesBase, which holds all its logic.
 */
namespace PellaLor.SMTP.Administration.Controls.Data {
	using System.Security.Permissions;
	using System.Web.UI;

	using PellaLor.Common;
	using PellaLor.Common.Plugin.v1.UserDirectory;
	using PellaLor.Common.Web;
	using PellaLor.Common.Web.Controls;
	using PellaLor.Common.Web.Controls.Data;
	using PellaLor.Common.Resources.Text;

	public sealed class DataGridChooseMailbox : DataGridMailboxesBase {
		public  DataGridChooseMailbox() : base(DataGridMailboxesBase.DataGridTypeEnum.ChoosePermission) {}
	}
}
