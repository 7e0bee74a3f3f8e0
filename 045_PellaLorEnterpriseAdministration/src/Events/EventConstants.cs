/*
 * Two string constants that tag usergroup update and delete events; any code matching these tags
 * must use these exact values.
 */
namespace PellaLor.Enterprise.Administration.Events
{
    public static class EventConstants
    {
        public const string EVENTTAG_USERGROUP_UPDATE = "EVT_USERGROUP_UPDATE";
        public const string EVENTTAG_USERGROUP_DELETE = "EVT_USERGROUP_DELETE";
    }
}
