/*
 * Supplies English fallback labels for the repeater plugin service controls, looked up through
 * TextResource under one section name by language and id.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
#region Namespace using directives

using PellaLor.Common.Resources.Text;

#endregion


    internal static class EnterpriseRepeaterPluginServicesTextResources
    {

        private const string TEXT_SECTION = "EnterpriseRepeaterPluginServices";
        internal const int TextIDConfigureService = 0;
        internal const int TextIDServiceState = 1;
        internal const int TextIDStartService = 2;
        internal const int TextIDStopService = 3;

        internal static string GetText(int languageID, int textID)
        {
            // The id also indexes TEXT to get the fallback, so an id outside 0 to 3 throws
            // IndexOutOfRangeException before the lookup runs.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        private static readonly string[] TEXT = new string[] 
        {           
            /* TextIDConfigureService */
            "Configure service",

            /* TextIDServiceState */
            "Service state",

            /* TextIDStartService */
            "Start service",

            /* TextIDStopService */
            "Stop service"
        };

    }
}
