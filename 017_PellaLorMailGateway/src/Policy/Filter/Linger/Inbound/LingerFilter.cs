using System;

using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.MailGateway.Policy.Filter.Linger.Inbound
{
    /// <summary>
    /// Class for filter.
    /// </summary>
    public sealed class LingerFilter : LingerFilterBase
    {
        /// <summary>
        /// This GUID is shared by the static information provider and ModuleGUID. ModuleGUID parses
        /// it again on each access.
        /// </summary>
        internal const string SW_MODULE_GUID = "{A19C1F82-40B2-4638-A4C6-7F385068B3DE}";

        /// <summary>
        /// The information provider
        /// </summary>
        private static readonly LingerFilterInformationProvider _informationProvider = new LingerFilterInformationProvider(MailDirectionEnum.Inbound, SW_MODULE_GUID);

        /// <summary>
        /// Public constructor
        /// </summary>
        public LingerFilter()
            : base(_informationProvider)
        {
        }

        /// <summary>
        /// Gets the plugin guid.
        /// </summary>
        /// <value>The guid.</value>
        public override Guid ModuleGUID
        {
            get
            {
                return new Guid(SW_MODULE_GUID);
            }
        }
    }
}
