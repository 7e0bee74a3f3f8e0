/*
 * Fixed GUID strings that identify the move-to-folder, quarantine and delete policy action
 * modules, one per mail direction.
 */
#region Imports

using System;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.PolicyAction
{
    public static class PluginPolicyActionModuleGuidConstants
    {
        /// <summary>
        /// The braced form is accepted by Guid.Parse, and the mixed letter case here does not
        /// matter when parsed.
        /// </summary>
        public const String MoveToFolderPolicyActionModuleGuid_Inbound = "{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}";

        public const String MoveToFolderPolicyActionModuleGuid_Internal = "{9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9}";

        public const String QuarantinePolicyActionModuleGuid_Inbound = "{724CF6BF-06F9-4398-A31F-493E39B0927F}";

        public const String QuarantinePolicyActionModuleGuid_Internal = "{61871871-6795-4E5E-BFBB-C3D4F62E51D7}";

        public const String DeletePolicyActionModuleGuid_Inbound = "{B6D085B0-8DF7-4676-9E9D-5E3508084651}";

        public const String DeletePolicyActionModuleGuid_Internal = "{628C94A8-4C19-4276-A69E-F0D4BFAC1D19}";
        /// <summary>
        /// Only the delete action has an outbound GUID among these constants.
        /// </summary>
        public const String DeletePolicyActionModuleGuid_Outbound = "{328F5172-542B-441C-B13C-A99D4B026CF0}";

    }
}
