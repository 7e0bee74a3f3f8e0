/*
 * Provides the outbound variant of the signature policy action. It passes the shared base class an
 * information provider built for outbound mail and its module GUID string, and the base class does
 * all the signature work. It reports the same GUID as its ModuleGUID.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Signature.Outbound
{
    /// <summary>
    /// This is a policy action that adds a small text at the end of each message defining that it has been scanned by the Mail Gateway product.
    /// </summary>
    public sealed class SignaturePolicyAction : SignaturePolicyActionBase
    {
        #region Constants

        internal const string SW_MODULE_GUID = "{AEF1D070-E678-42A4-A241-14501B9FE2EA}";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SignaturePolicyAction"/> class.
        /// </summary>
        public SignaturePolicyAction()
            : base(new SignaturePolicyActionInformationProvider(MailDirectionEnum.Outbound, SW_MODULE_GUID))
        {
        }

        #endregion Constructors

        #region Plugin Implementation

        /// <summary>
        /// Gets the module guid.
        /// </summary>
        public override Guid ModuleGUID
        {
            get
            {
                // Parses the same string constant that was given to the information provider, so
                // both always report one identifier, and a new Guid is built on every read.
                return new Guid(SW_MODULE_GUID);
            }
        }

        #endregion Plugin Implementation
    }
}
