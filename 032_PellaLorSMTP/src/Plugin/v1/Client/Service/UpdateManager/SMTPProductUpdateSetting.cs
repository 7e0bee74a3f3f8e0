/*
 * Describes the SMTP product to the update framework. It supplies a fixed module GUID, a version
 * parsed from a fixed string, and a localized name and description. It also has a factory that
 * returns the engine type aliased here as SMTPProductUpdateEngine.
 */
using System;
using System.Resources;

using PellaLor.Common;
using PellaLor.Common.Plugin;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Update;
using SMTPProductUpdateEngine = PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager.EnterpriseProductUpdateEngine;
using SMTPProductUpdateSettingTextResources = PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager.Resources.Text.EnterpriseProductUpdateSettingTextResources;

namespace PellaLor.SMTP.Plugin.v1.Client.Service.UpdateManager
{
    /// <summary>
    /// Setting
    /// </summary>
    [Serializable]
    public sealed class SMTPProductUpdateSetting : ProductUpdateSetting
    {
        #region constants

        private static readonly Guid UPDATE_GUID = new Guid ( 0xf2e5c9aa, 0xae9b, 0x4a48, 0xba, 0xc9, 0x04, 0xd9, 0x5e, 0xe6, 0x39, 0xea );

        #endregion

        public SMTPProductUpdateSetting ( )
        {
        }

        #region IProductUpdate Members

        public override int UpdateOrder
        {
            get
            {
                // The lowest possible int value for the update order.
                return int.MinValue;
            }
        }

        public override ProductUpdateTypeEnum UpdateType
        {
            get
            {
                // Reports Unknown rather than a specific update type.
                return ProductUpdateTypeEnum.Unknown;
            }
        }

        public override ProductUpdateEngine CreateProductUpdateEngine ( )
        {
            // Returns a new engine on each call.
            return new SMTPProductUpdateEngine ( );
        }

        #endregion


        #region IModule members

        public override string GetModuleFullName(int languageID)
        {
            // In the text resources, index 0 holds the name and index 1 the description.
            return SMTPProductUpdateSettingTextResources.GetText(languageID, 0);
        }

        public override string GetModuleDescription(int languageID)
        {
            return SMTPProductUpdateSettingTextResources.GetText(languageID, 1);
        }

        public override Guid ModuleGUID
        {
            get
            {
                return UPDATE_GUID;
            }
        }

        public override long ProductVersionNumber
        {
            get
            {
                // Parsed again from the fixed string on every read.
                return Conversion.ConvertVersionNumberToLong("3.2.4.5");
            }
        }

        #endregion
    }
}
