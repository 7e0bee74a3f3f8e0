/*
 * Describes a poolable mail transaction by its direction, sender and recipient count. It also
 * gives the manager for post-processing email changes made by policy actions.
 */
using System;

using PellaLor.Common;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
using PellaLor.Exchange.Policy.PolicyAction;

namespace PellaLor.Exchange.Processing.Transaction
{
    internal interface IProcessingTransaction : IPoolableObject
    {
        MailDirectionEnum MailDirection { get; }

        Sender Sender { get; }
        Int32 RecipientCount { get; }

        IPolicyActionPostProcessingEmailManipulationManager PolicyActionPostProcessingEmailManipulationManager { get; }
    }
}
