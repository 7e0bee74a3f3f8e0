namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the policies page, its policy action range dialogs and the add
    /// policy action control.
    /// </summary>
    internal sealed class EnterprisePoliciesTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseAdministrationPolicies";
#endregion TEXT_SECTION

#region TEXT Ids
        private const int TextIDPolicyHeaderDescription = 3;
        private const int TextIDCreateNewPolicyActionRange = 25;
        private const int TextIDPolicyActionRangeDescription = 32;
        private const int TextIDNoPolicyActionRangeDefinedDescription = 37;

        /// <summary>
        /// Named text ids of the add policy action control; each is an index into TEXT.
        /// </summary>
        internal static class IDs
        {
            internal const int NoPolicyActionsToAdd = 10;
            internal const int AddNewPolicyAction = 11;
        }
#endregion TEXT Ids

        private EnterprisePoliciesTextResources()
        {
        }

        /// <summary>
        /// textID must be a valid index into TEXT, otherwise the array lookup throws. The spam
        /// score range (39) and the filter texts (40, 41) keep their placeholders for the caller.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            switch (textID)
            {
                case TextIDPolicyHeaderDescription:
                    text = string.Format(text, WhitelabelConfiguration.ProductName, "<br/><br/>", "<br/><br/>");
                    break;

                case TextIDPolicyActionRangeDescription:
                    text = string.Format(text, "<br/><br/>");
                    break;

                case TextIDNoPolicyActionRangeDefinedDescription:
                    // The button named in the text is the one that creates a range.
                    text = string.Format(text, GetText(languageID, TextIDCreateNewPolicyActionRange));
                    break;
            }

            return text;
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 */
		"",

	/* 1 - i18 DeleteCurrentPolicy */
		"Delete current policy",

	/* 2 */
		"",

	/* 3 - TextIDPolicyHeaderDescription */
		"|PRODUCT NAME| works through the use of policies.|BR|A policy contains the individual filter settings, and defines which actions that should be applied to the e-mail when an e-mail is accepted or blocked.|BR|Each mailbox is assigned a policy and thus defines how inbound e-mails to the mailbox should be processed.",

	/* 4 */
		"Filter settings",

	/* 5 */
		"Accept actions",

	/* 6 */
		"Block actions",

	/* 7 */
		"Mailboxes",

	/* 8 */
		"",

	/* 9 */
		"",

	/* 10 - IDs.NoPolicyActionsToAdd */
		"No policy actions available to add",

	/* 11 - IDs.AddNewPolicyAction */
		"Choose policy action to add",

	/* 12 */
		"",

	/* 13 - page title */
		"Policies",

	/* 14 */
		"",

	/* 15 */
		"",

	/* 16 */
		"",

	/* 17 */
		"Import Users to this Policy",

	/* 18 */
		"",

	/* 19 - choose mail filter dialog title */
		"Choose mail filter to add",

	/* 20 */
		"",

	/* 21 - user filter settings tab */
		"User settings",

	/* 22 */
		"",

	/* 23 */
		"",

	/* 24 */
		"",

	/* 25 - create range title */
		"Create new policy action range",

	/* 26 */
		"Create empty policy action range",

	/* 27 */
		"Copy policy action settings from standard policy action list",

	/* 28 */
		"Copy policy action settings from an existing policy action range",

	/* 29 */
		"Spam score range",

	/* 30 */
		"Minimum spam score",

	/* 31 */
		"Maximum spam score",

	/* 32 - TextIDPolicyActionRangeDescription */
		"A policy action range is a way to group a number of Policy Actions that should be applied to e-mails with a specific spam score.|BR|It is possible to refine this range by defining that a given policy range should only be applied if a specific filter has been the cause of the spam score.",

	/* 33 */
		"Copy policy action settings",

	/* 34 */
		"Only apply this policy action range if an e-mail has been blocked by the following mail filter",

	/* 35 */
		"Only apply this policy action range if an e-mail has been accepted by the following mail filter",

	/* 36 */
		"Apply to all mail filters",

	/* 37 - TextIDNoPolicyActionRangeDefinedDescription */
		"No policy action ranges defined. Please click the \"|CREATENEWPOLICYACTIONRANGE|\" button to create a new policy action range.",

	/* 38 - configure range title */
		"Configure range",

	/* 39 - minimum, maximum */
		"Spam score range [|MINNUMBER| - |MAXNUMBER|]",

	/* 40 - filter name */
		"Only when |FILTERNAME| has accepted the e-mail",

	/* 41 - filter name */
		"Only when |FILTERNAME| has blocked the e-mail",

	/* 42 - i18 MutuallyExclusivePolicyActionsWarning */
		"The selected policy actions are mutually exclusive and cannot be used together"
        };
    }
}
