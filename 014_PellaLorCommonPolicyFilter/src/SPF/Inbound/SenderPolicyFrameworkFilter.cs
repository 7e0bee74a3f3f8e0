using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.Filter.SPF.Inbound
{
    /// <summary>
    /// The Inbound SPF Sender Policy plugin
    /// </summary>
    public sealed class SenderPolicyFrameworkFilter : SenderPolicyFrameworkFilterBase
    {
        /// <summary>
        /// The plugin's unique identifier.
        /// </summary>
        internal readonly static Guid MODULE_GUID = new Guid("{7C0DAE8A-1F20-4E48-BCE6-9E012C32C93F}");

        /// <summary>
        /// A bereft equivalent of <see cref="SenderPolicyFrameworkFilter.MODULE_GUID"/>
        /// </summary>
        internal const string SW_MODULE_GUID = "{7C0DAE8A-1F20-4E48-BCE6-9E012C32C93F}";

        /// <summary>
        /// Readonly singleton object instance of the object that holds information about the mail filter (e.g. description, copyright, and so on).
        /// </summary>
        private static readonly SenderPolicyFrameworkFilterInformationProvider _informationProvider =
          new SenderPolicyFrameworkFilterInformationProvider(PellaLor.Common.Plugin.v1.MailDirectionEnum.Inbound, SenderPolicyFrameworkFilter.MODULE_GUID);


        /// <summary>
        /// Constructor.
        /// </summary>
        public SenderPolicyFrameworkFilter()
          : base(_informationProvider)
        {
        }

        /// <summary>
        /// Gets a globally unique identifier (GUID) that identifies the plugin instance.
        /// </summary>
        public override Guid ModuleGUID
        {
            get 
            {
                return MODULE_GUID;
            }
        }

    }
}
