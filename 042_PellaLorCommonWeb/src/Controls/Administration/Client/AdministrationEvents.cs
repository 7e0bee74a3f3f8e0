namespace PellaLor.Common.Web.Controls.Administration.Client
{
    /// <summary>
    /// The tags of the administration's events as the enterprise administration's WebForms dialogs fire them on the solution's event pool.
    /// </summary>
    public static class AdministrationEvents
    {
        /// <summary>
        /// A usergroup was changed: the tag the console's cache manager subscribes to (its usergroups are read again).
        /// </summary>
        public const string EVT_USERGROUP_UPDATE = "EVT_USERGROUP_UPDATE";
    }
}
