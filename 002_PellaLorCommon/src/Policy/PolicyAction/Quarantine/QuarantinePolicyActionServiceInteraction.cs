/*
 * Forwards quarantine requests to a separate plugin service by name: each method resolves the
 * IPluginHost singleton and calls PluginMethodInvocation with the service module GUID, a
 * method-name string and an argument array. The three methods that return data pass true as the
 * final flag, and the three void ones pass false and discard any result.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    /// <summary>
    /// Holds no state of its own, and GetQuarantineManager creates a new instance on each call.
    /// </summary>
    internal sealed class QuarantinePolicyActionServiceInteraction : IQuarantineManagerInteraction
    {
        /// <summary>
        /// The module GUID of QuarantinePolicyActionService (its MODULE_GUID).
        /// </summary>
        private static readonly Guid SERVICE_MODULE_GUID = new Guid(PluginServiceModuleGuidConstants.QuarantinePolicyActionServiceModuleGuid);

        public QuarantinedEmailContent GetQuarantinedEmailContent(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // The `as` cast yields null when the host returns null or an object of another type,
            // so callers must handle a null result.
            return ObjectContainer.ResolveSingleton<IPluginHost>(true).PluginMethodInvocation(SERVICE_MODULE_GUID, "GetQuarantinedEmailContent", new object[] { mailID, uniqueUserID, mailDirection }, true) as QuarantinedEmailContent;
        }

        public QuarantinedEmailInfoList GetQuarantinedEmailList(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // Arguments are passed by position, so their order must match the parameter order of
            // the service method with this name.
            return ObjectContainer.ResolveSingleton<IPluginHost>(true).PluginMethodInvocation(SERVICE_MODULE_GUID, "GetQuarantinedEmailList", new object[] { uniqueUserID, mailDirection }, true) as QuarantinedEmailInfoList;
        }


        public void DeleteQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            ObjectContainer.ResolveSingleton<IPluginHost>(true).PluginMethodInvocation(SERVICE_MODULE_GUID, "DeleteQuarantinedEmails", new object[] { mailIDs, uniqueUserID, mailDirection }, false);
        }

        public void UnlockQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            ObjectContainer.ResolveSingleton<IPluginHost>(true).PluginMethodInvocation(SERVICE_MODULE_GUID, "UnlockQuarantinedEmails", new object[] { mailIDs, uniqueUserID, mailDirection }, false);
        }

        public void EmptyQuarantine(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // Sends only the user and direction, with no mail IDs, unlike the delete and unlock
            // calls.
            ObjectContainer.ResolveSingleton<IPluginHost>(true).PluginMethodInvocation(SERVICE_MODULE_GUID, "EmptyQuarantine", new object[] { uniqueUserID, mailDirection }, false);
        }

        public Byte[] GetQuarantinedEmailData(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // Like the other typed calls, this returns null rather than throwing when the result
            // is not a byte array.
            return ObjectContainer.ResolveSingleton<IPluginHost>(true).PluginMethodInvocation(SERVICE_MODULE_GUID, "GetQuarantinedEmailData", new object[] { mailID, uniqueUserID, mailDirection }, true) as byte[];
        }
    }
}
