/*
 * Binds a mailbox data grid to the SMTP mailbox grid type, so the shared base class supplies all
 * columns, data loading and behaviour.
 */
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Resources.Text;
using PellaLor.Common;
using PellaLor.Common.Web.Controls.Administration.Client;

namespace PellaLor.SMTP.Administration.Controls.Data
{
    public sealed class DataGridMailboxes : DataGridMailboxesBase
    {
        /// <summary>
        /// The enum value passed to the base constructor is the only thing that sets this grid
        /// apart from other mailbox grids.
        /// </summary>
        public DataGridMailboxes() : base(DataGridTypeEnum.SMTPMailboxes)
        {
        }
    }
}
