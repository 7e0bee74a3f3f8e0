using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy
{
  /// <summary>
  /// Policy interface. A policy is used to control who
  /// receives and can send emails, and how the emails that
  /// match the policy criteria is filtered/handled.
  /// <para>
  /// The filtering is controlled by two objects.
  /// </para>
  /// <para>
  /// The IMailFilter object decides wether a mail is considered
  /// spam (matches the criteria) or ham (not spam). And it does
  /// so by assigning a spam score to the mail.
  /// </para>
  /// <para>
  /// The IPolicyAction object decides what to do with an email,
  /// depending on the spam score of the mail.
  /// </para>
  /// <para>
  /// The following transport plugins are called
  /// in order after the email has been completely sent.
  /// </para>
  /// <code>
  /// List&lt;UserInformation&gt; emailSenders = ...;
  /// List&lt;UserInformation&gt; emailRecipients = ...;
  /// IPolicy policy = ...
  /// if (policy.MayFilter(emailSenders,emailRecipients))
  /// {
  ///   // mail filter:
  ///   List&lt;IMailFilter&gt; mailFilters = policy.GetFilters(mailDirection);
  ///   foreach (IMailFilter filter in mailFilters)
  ///   {
  ///     // save for accept action:
  ///     supportedHeaders = filter.Languages;
  ///     // apply filter
  ///     MailFilterResult filterResult = filter.CheckMail(emailSenders, emailRecepients, transaction);
  ///     SPAMSolutionType spamType = filterResult.SPAMType;
  ///     if (spamType == SPAMSolutionType.RejectRecipient)
  ///     {
  ///       FilterMoreRecipients(recepient);
  ///     }
  ///     else if (spamType == SPAMSolutionType.RejectEmail)
  ///     {
  ///       ApplySpamAction();
  ///       RestoreDefaultRecipients();
  ///       return;
  ///     }
  ///     spamScore += filterResult.Score;
  ///   }
  ///   // done email filter. apply actions to mail:
  ///   IPolicyAction actionObj;
  ///   if (hasSpamScorePolicyActions)
  ///   {
  ///     actionObj = policy.GetSpamScorePolicyAction(type, SpamScore);
  ///     if (actionObj==null) actionObj = policy.GetPolicyAction(this.ActionGUID, type, mailDirection);
  ///   }
  ///   else
  ///   {
  ///     actionObj = policy.GetPolicyAction(this.ActionGUID, type, mailDirection);
  ///   }
  ///   if (actionObj is AcceptAction)
  ///   {
  ///     RestoreReceipients();
  ///     ApplyLanguageFilterToHeaders(supportedHeaders);
  ///     ApplyOriginalRecipients();
  ///   }
  ///   actionObj.ActionApply(emailRecipients, emailSenders, transaction);
  /// }
  /// </code>
  /// </summary>
  public interface IPolicy : IDistributedObject, IPluginGlobalMasterServiceSettingsParticipant
  {
    /// <summary>
    /// Returns the policy action identified by its guid.
    /// </summary>
    /// <param name="policyActionGUID">The guid of the policy action</param>
    /// <param name="type">The type of the action</param>
    /// <param name="mailDirection">The mail direction (inbound or outbound)</param>
    /// <returns>IPolicyAction object</returns>
    IPolicyAction GetPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, MailDirectionEnum mailDirection);

    /// <summary>
    /// Returns the advanced policy action identified by its guid and range guid.
    /// </summary>
    /// <param name="policyActionGUID">The guid of the policy action</param>
    /// <param name="type">The type of the action</param>
    /// <param name="rangeGuid">The guid of the range the action belongs to</param>
    /// <param name="mailDirection">The mail direction (inbound or outbound)</param>
    /// <returns>IPolicyAction object</returns>
    IPolicyAction GetAdvancedPolicyAction(Guid policyActionGUID, PolicyActionTypeEnum type, Guid rangeGuid, MailDirectionEnum mailDirection);

    /// <summary>
    /// Returns a filter based on the GUID via MailDirection access
    /// </summary>
    /// <param name="mailFilterGUID">The GUID</param>
    /// <param name="mailDirection">The MailDirection parameter</param>
    /// <returns>IMailFilter from the policy. Null is returned if no filter can be found.</returns>
    IMailFilter GetMailFilter(Guid mailFilterGUID, MailDirectionEnum mailDirection);

    /// <summary>
    /// If a policy has multiple spam score aggregated policy actions, then this method
    /// wraps the access to the GetActionByRangeList method in PolicyActionList class.
    /// </summary>
    /// <param name="type">The type of the action</param>
    /// <param name="spamScore">The spam score associated with the mail</param>
    /// <param name="mailFilterGuid">The filter guid identifier which will allow us to select the correct list
    /// of actions if a policy specify different filters per direction</param>
    /// <param name="mailDirection">The mail direction (inbound or outbound)</param>
    /// <returns>PolicyActionList object, can be null</returns>
    PolicyActionList GetSpamScorePolicyActions(PolicyActionTypeEnum type, uint spamScore,
      Guid mailFilterGuid, MailDirectionEnum mailDirection);

    /// <summary>
    /// Returns list of accept actions
    /// </summary>
    /// <param name="mailDirection">The mail direction</param>
    /// <returns>PolicyActionList</returns>
    PolicyActionList GetAcceptActions(MailDirectionEnum mailDirection);

    /// <summary>
    /// Returns a list of block actions
    /// </summary>
    /// <param name="mailDirection">The mail direction</param>
    /// <returns>PolicyActionList</returns>
    PolicyActionList GetBlockActions(MailDirectionEnum mailDirection);

    /// <summary>
    /// Returns a list of advanced block actions
    /// </summary>
    /// <param name="mailDirection">The mail direction</param>
    /// <returns>List of PolicyActionRangeList</returns>
    List<PolicyActionRangeList> GetAdvancedBlockActions(MailDirectionEnum mailDirection);

    /// <summary>
    /// Check if advanced block action has been enabled
    /// </summary>
    /// <param name="mailDirection">The mail direction</param>
    /// <returns>Advanced Block action status</returns>
    bool GetUseAdvancedBlockActionList(MailDirectionEnum mailDirection);

    /// <summary>
    /// Set the advanced block action setting
    /// </summary>
    /// <param name="mailDirection">The mail direction</param>
    /// <param name="enabled">Enable the advanced block list</param>
    void SetUseAdvancedBlockActionList(MailDirectionEnum mailDirection, bool enabled);

    /// <summary>
    /// Returns the policy name
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Returns the policy guid
    /// </summary>
    Guid PolicyGUID { get; }

    /// <summary>
    /// Returns the usergroup guid
    /// </summary>
    Guid UsergroupID { get; }

    /// <summary>
    /// Returns the filters associated with the Inbound or Outbound
    /// </summary>
    /// <param name="mailDirection">Mail direction</param>
    /// <returns>Returns a list of mail filter plugins</returns>
    List<IMailFilter> GetFilters(MailDirectionEnum mailDirection);

    /// <summary>
    /// Figures out if a policy allows greylisting.
    /// </summary>
    /// <param name="mailDirection">The direction of the email</param>
    /// <returns>True if a policy may greylist, otherwise false</returns>
    bool MayGreylist(MailDirectionEnum mailDirection);

    /// <summary>
    /// Returns the SmtpMailFilters NOT sorted
    /// </summary>
    /// <param name="mailDirection">Mail direction</param>
    /// <returns>Returns a list of SmtpMailFilter plugins</returns>
    List<ISmtpMailFilter> GetSmtpMailFilters(MailDirectionEnum mailDirection);

    /// <summary>
    /// Checks if the policy is the default policy (created
    /// when creating a user group).
    /// </summary>
    bool IsDefault { get; }

    
    /// <summary>
    /// The synchronization root that handles access to the policy.
    /// <para>
    /// It should be used to check if the policy has been changed.
    /// D not use it when modifying a policy as it will slow down
    /// a policy considerable for the usergroup policies.
    /// </para>
    /// </summary>
    IReaderWriterLock SyncRoot { get; }

    /// <summary>
    /// Sorts the mail filter plugins by their DefaultFilterOrder value
    /// </summary>
    void SortMailFilterByDefaultOrder();
  }
}
