using System;
using PellaLor.Common.Policy;

namespace PellaLor.Common.Policy.PolicyAction.Delete
{
    public sealed class DeletePolicyAction
        : PolicyAction
    {
        /// <summary>
        /// Returned by ModuleGUID; the text is the same as SW_MODULE_GUID, so changing one without
        /// the other leaves two different module identities in this class.
        /// </summary>
        static readonly private Guid _moduleGuid = new Guid("{B6D085B0-8DF7-4676-9E9D-5E3508084651}");
        private const string SW_MODULE_GUID = "{B6D085B0-8DF7-4676-9E9D-5E3508084651}";
        /// <summary>
        /// Run position among policy actions; a plain constant, so moving this action in the
        /// sequence means changing this value.
        /// </summary>
        private const int _actionOrder = 7000;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeletePolicyAction"/> class.
        /// </summary>
        public DeletePolicyAction()
        { 
            // Empty constructor needed for Plugin.
        }

        
        // Inherited from superclass
        protected override void LoadSettingsCallback(PellaLor.Common.Plugin.v1.ISettings settings)
        {
            // Do nothing since we do not have any settings to load/load from db
        }

        /// <summary>
        /// (Override) Gets the Guid of the update module.
        /// </summary>
        /// <value>The <see cref="Guid"/> of the update module.</value>
        public override Guid UpdateModuleGUID
        {
            get
            {
                // Reports the shared update module of the policy actions rather than this module's
                // own Guid.
                return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID;
            }
        }

        public override int ActionOrder
        {
            get
            {
                return _actionOrder;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DeletePolicyAction"/> is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public override bool Enabled
        {
            get
            {
                // Always true; this action has no setting that can turn it off.
                return true;
            }
        }

        protected override PolicyActionApplyActionResultEnum ApplyActionCallback(PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser user, PellaLor.Common.Policy.IMailTransaction transaction)
        {
            // Every call reports DeleteAndContinue, whatever the user or transaction; neither
            // argument is read, so the engine deletes the message and keeps processing the
            // remaining actions.
            return PolicyActionApplyActionResultEnum.DeleteAndContinue;
        }

        public override Type PluginAdmin
        {
            get
            {
                return typeof(DeletePolicyActionAdministration);
            }
        }

        #region MODULEOVERRIDES Here goes the standard plugin methods! ------------------------------------------

        /// <summary> (Override) Gets the module description.</summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns> A localized module description.</returns>
        public override string GetModuleDescription(int languageID)
        {
            // Text index 1 holds the description and index 0 the full name, so the two calls must
            // keep these indices.
            return DeletePolicyActionTextResource.GetText(languageID, 1);
        }

        /// <summary>(Override) Gets the module full name.</summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns> A localized module full name.</returns>
        public override string GetModuleFullName(int languageID)
        {
            return DeletePolicyActionTextResource.GetText(languageID, 0);
        }

        /// <summary> (Override) Gets the unique Guid for the module.</summary>
        /// <value>The unique <see cref="Guid"/> for the module.</value>
        public override Guid ModuleGUID
        {
            get
            {
                return _moduleGuid;
            }
        }
        #endregion

        protected override PellaLor.Common.Plugin.v1.ISettings CreateDefaultSettings()
        {
            // Supplies the settings object the plugin base expects, although this action loads
            // nothing into it.
            return new DeletePolicyActionSettings();
        }
    }
}
