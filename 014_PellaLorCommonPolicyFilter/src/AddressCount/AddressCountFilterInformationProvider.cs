/*
 * Describes the address count filter to the plugin host. The four constructors only forward to the
 * base: a parameterless one, a direction-and-GUID one used by the Internal and Outbound filters,
 * one reading from a SerializationReader, and the private SerializationInfo one for runtime
 * deserialization. The rest supplies fresh default settings, the web administration control type,
 * a default filter order of 900, and localized title and description texts from
 * AddressCountFilterTextResource.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.AddressCount
{
    /// <summary>
    /// [Serializable] together with the private SerializationInfo constructor lets .NET runtime
    /// serialization recreate the provider.
    /// </summary>
    [Serializable]
    public sealed class AddressCountFilterInformationProvider : MailFilterInformationProviderBase
    {
        //-------------------------------------------------------------------------
        public AddressCountFilterInformationProvider()
            : base()
        {
        }

        //-------------------------------------------------------------------------
        internal AddressCountFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
            : base(mailDirection, filterGuid)
        {
        }

        //-------------------------------------------------------------------------
        public AddressCountFilterInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        //-------------------------------------------------------------------------
        private AddressCountFilterInformationProvider(
            SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        //-------------------------------------------------------------------------
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            // Returns a new instance on each call, so every caller, including
            // AddressCountFilterBase's constructor, gets its own mutable settings object.
            return new AddressCountFilterSettings();
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.AddressCount.Web.AddressCountFilterAdministration); }
        }

        public override int DefaultFilterOrder
        {
            get { return 900; }
        }

        //-------------------------------------------------------------------------
        public override string GetMailFilterTitle( int languageID )
        {
            // Uses the same text IDs as the filter's GetModuleFullName and GetModuleDescription,
            // so title and module name read identically.
            return AddressCountFilterTextResource.GetText( languageID, AddressCountFilterTextResource.TextIDModuleFullName );
        }

        //-------------------------------------------------------------------------
        public override string GetMailFilterDescription( int languageID )
        {
            return AddressCountFilterTextResource.GetText( languageID, AddressCountFilterTextResource.TextIDModuleDescription );
        }

    }
}
