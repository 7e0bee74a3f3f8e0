/*
 * Builds a JSON-ready snapshot of installation plugin details, limited to the parts selected by a
 * flags value. The constructor fills one MailDirectionDetailsData per supported mail direction and
 * an array of plugin service entries, each localized to a language ID. JsonSerialize then writes
 * only the parts that were built, so a caller that asks for policy plugins alone (as the web
 * method handler in this document does) gets no PluginServiceInformation attribute at all.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    /// <summary>
    /// Data container for serializing plugin details.
    /// </summary>
    public sealed class PluginDetailsData : IJSONWritableObject
    {
        #region PluginDetailsTypeEnum type enumeration

        /// <summary>
        /// Flags describing which details are included.
        /// </summary>
        [Flags]
        public enum PluginDetailsTypeEnum
        {
            /// <summary>
            /// Include policy plugins.
            /// </summary>
            PolicyPlugins = 1,

            /// <summary>
            /// Include plugin services.
            /// </summary>
            PluginServices = 2,
        }

        #endregion

        #region Member variables

        /// <summary>
        /// These stay null unless the constructor builds them; JsonSerialize uses null to mean
        /// "leave this attribute out".
        /// </summary>
        private readonly MailDirectionDetailsData _inboundDetails;
        private readonly MailDirectionDetailsData _outboundDetails;
        private readonly MailDirectionDetailsData _internalDetails;
        private readonly PluginServiceInformationData[] _pluginServiceInformation;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginDetailsData" /> class.
        /// </summary>
        /// <param name="insDetails">The installation details.</param>
        /// <param name="languageID">The language ID.</param>
        /// <param name="pluginDetailsTypes">Specify which details to include.</param>
        internal PluginDetailsData(InstallationDetails insDetails, int languageID, PluginDetailsTypeEnum pluginDetailsTypes)
        {
            // Each flag is tested on its own, so 3 (PolicyPlugins | PluginServices) builds both
            // parts, while 0 builds nothing and serializes an empty attribute list.
            if ((pluginDetailsTypes & PluginDetailsTypeEnum.PolicyPlugins) == PluginDetailsTypeEnum.PolicyPlugins)
            {
                foreach (var mailDirection in insDetails.SupportedMailDirections)
                {
                    // Only Inbound, Outbound and InternalSpam are mapped to fields, and any other
                    // direction is skipped. If a direction were listed twice, the later instance
                    // would replace the earlier one.
                    switch (mailDirection)
                    {
                        case MailDirectionEnum.Inbound:
                            {
                                _inboundDetails = new MailDirectionDetailsData(insDetails, mailDirection, languageID);

                                // Continue moves to the next direction here, which is the same
                                // outcome as the break in the InternalSpam case.
                                continue;
                            }
                        case MailDirectionEnum.Outbound:
                            {
                                _outboundDetails = new MailDirectionDetailsData(insDetails, mailDirection, languageID);

                                continue;
                            }
                        case MailDirectionEnum.InternalSpam:
                            {
                                _internalDetails = new MailDirectionDetailsData(insDetails, mailDirection, languageID);

                                break;
                            }
                    }
                }
            }

            if ((pluginDetailsTypes & PluginDetailsTypeEnum.PluginServices) == PluginDetailsTypeEnum.PluginServices)
            {
                var pluginServices = insDetails.PluginServices;

                var count = pluginServices.Count;

                // The array is sized from the service count, so an installation with no services
                // gets an empty array rather than null, and the attribute is still written.
                _pluginServiceInformation = new PluginServiceInformationData[count];

                for (var i = 0; i != count; i++)
                {
                    _pluginServiceInformation[i] = new PluginServiceInformationData(pluginServices[i], languageID);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes this instance to JSON format using a specified JSON writer.
        /// </summary>
        /// <param name="writer">The JSON writer to use.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // Attributes are collected one by one because how many are written depends on which
            // parts the constructor built.
            var serializeAttributes = new System.Collections.Generic.List<JsonAttributeSerializer>();

            // Inbound, outbound and internal details are written in that order, each only if its
            // direction was supported and requested.
            if (_inboundDetails != null)
            {
                serializeAttributes.Add(writer.CreateAttributeSerializer("InboundDetails", _inboundDetails));
            }

            if (_outboundDetails != null)
            {
                serializeAttributes.Add(writer.CreateAttributeSerializer("OutboundDetails", _outboundDetails));
            }

            if (_internalDetails != null)
            {
                serializeAttributes.Add(writer.CreateAttributeSerializer("InternalDetails", _internalDetails));
            }

            if (_pluginServiceInformation != null)
            {
                serializeAttributes.Add(writer.CreateAttributeSerializer("PluginServiceInformation", _pluginServiceInformation));
            }

            writer.Serialize(serializeAttributes);
        }

        #endregion
    }
}
