/*
 * Describes a mail filter to the plugin framework by supplying fresh default global and per-user
 * settings objects, the type of the web control that administers its policy settings, a fixed
 * default order, and a title and description looked up by language ID. Instances are built from a
 * mail direction and filter GUID, or restored through SerializationReader or standard .NET
 * serialization, with all state handled by the base class.
 */
namespace PellaLor.Common.Policy.Filter.Community
{
    #region Using Directives

    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.Plugin;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;

    #endregion Using Directives

    /// <summary>
    /// Defines the Spam filter information class
    /// </summary>
    [Serializable]
    public sealed class CommunityFilterInformationProvider : MailFilterInformationProviderBase
    {
        public CommunityFilterInformationProvider()
        { }

        /// <summary>
        /// Only code in the same assembly can bind a provider to a mail direction and filter GUID,
        /// which are passed unchanged to the base class.
        /// </summary>
        internal CommunityFilterInformationProvider(
            MailDirectionEnum mailDirection, 
            Guid filterGuid)
            : base(mailDirection, filterGuid)
        { }

        #region Construction

        /// <summary>
        /// Creates a new instance of CommunityFilterInformationProvider class.
        /// </summary>
        /// <param name="reader">Data to deserialize from.</param>
        public CommunityFilterInformationProvider(SerializationReader reader)
            : base(reader)
        { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        private CommunityFilterInformationProvider(
            SerializationInfo info, 
            StreamingContext context)
            : base(info, context)
        { }

        #endregion Construction

        #region IMailFilterInformationProvider Members

        /// <summary>
        /// Each call returns a new object, so callers never share or alter one another's defaults.
        /// </summary>
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            return new CommunityFilterSettings();
        }

        public override IMailFilterUserSettings CreateDefaultUserSettings()
        {
            return new CommunityFilterUserSettings();
        }

        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            // Returns a type rather than an instance, so whoever hosts the administration page
            // must create the control.
            get { return typeof(PellaLor.Common.Policy.Filter.Community.Web.CommunityFilterAdministration); }
        }

        public override int DefaultFilterOrder
        {
            // Fixed value, the same for every instance whatever its direction or GUID.
            get { return 3000; }
        }

        #endregion IMailFilterInformationProvider Members

        public override string GetMailFilterTitle(int languageID)
        {
            // Both text lookups use the same resource with different text IDs, so a missing
            // language behaves the same for title and description.
            return CommunityFilterTextResource.GetText(
                languageID,
                CommunityFilterTextResource.TextIDModuleFullName);
        }

        public override string GetMailFilterDescription(int languageID)
        {
            return CommunityFilterTextResource.GetText(
                languageID,
                CommunityFilterTextResource.TextIDModuleDescription);
        }
    }
}
