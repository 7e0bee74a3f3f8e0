/*
 * Holds the policy page's text IDs and their English defaults, and resolves them through
 * TextResource under the section "SMTPAdministrationPolicies". Each ID is the position of its
 * default in TEXT, so IDs and array order must move together. GetText returns the looked-up text,
 * and for two IDs it also fills a {0} placeholder before returning. Tokens between bars, such as
 * |FILTERNAME|, are returned untouched.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	internal sealed class PoliciesTextResource : ISMTPTextSection, ITextSection
	{
		// Usage: TextResource.GetText(languageID, PoliciesTextResource.TEXT_SECTION, PoliciesTextResource.TextIDNew, PoliciesTextResource.TEXT[PoliciesTextResource.TextIDNew])

		internal const string TEXT_SECTION = "SMTPAdministrationPolicies";

		/// <summary>
		/// Every ID is an index into TEXT. Inserting an entry anywhere but the end shifts every
		/// later default under the wrong ID.
		/// </summary>
		internal const int TextIDCreateNewPolicy = 0;
		internal const int TextIDDeleteCurrentPolicy = 1;
		internal const int TextIDCurrentPolicy = 2;

		internal const int TextIDPolicyHeaderDescription = 3;
		internal const int TextIDFilterSettings = 4;
		internal const int TextIDAcceptActions = 5;
		internal const int TextIDBlockActions = 6;
		internal const int TextIDMailboxes = 7;

		internal const int TextIDEnterTheNameOfTheNewPolicy = 8;
		internal const int TextIDNameOfNewPolicy = 9;

		internal const int TextIDNoPolicyActionsAvailableToAdd = 10;
		internal const int TextIDChoosePolicyActionToAdd = 11;
		internal const int TextIDConfiguration = 12;
		
		internal const int TextIDPolicies = 13;
		internal const int TextIDPageTitle = 14;
		internal const int TextIDPageDescription = 15;

		internal const int TextIDSearchForPolicyByMailbox = 16;
		internal const int TextIdChangeMultipleUsersPolicy = 17;

		internal const int TextIDNoMailFiltersAvailableToAdd = 18;
		internal const int TextIDChooseMailFilterToAdd = 19;
		/// <summary>
		/// The default at index 20 reads "Advanced configuration", so the text for this ID comes
		/// from the array and not from the constant's name.
		/// </summary>
		internal const int TextIDConfigurePolicySettings = 20;

		internal const int TextIDCreateNewPolicyActionRange = 21;
		internal const int TextIDCreateEmptyPolicyActionRange = 22;
		internal const int TextIDCopyDataFromStandardPolicyActionList = 23;
		internal const int TextIDCopyDataFromExistingPolicyActionRange = 24;
		internal const int TextIDSpamScoreRange = 25;
		internal const int TextIDMinimumSpamScore = 26;
		internal const int TextIDMaximumSpamScore = 27;

		internal const int TextIDPolicyActionRangeDescription = 28;
		internal const int TextIDCopyPolicyActionSettings = 29;
		internal const int TextIDOnlyApplyPolicyRangeIfFilterBlockedDescription = 30;
		internal const int TextIDOnlyApplyPolicyRangeIfFilterAcceptedDescription = 31;
		internal const int TextIDApplyToAllMailFilters = 32;

		internal const int TextIDNoPolicyActionRangeDefinedDescription = 33;
		internal const int TextIDConfigureRange = 34;
		/// <summary>
		/// The |MINNUMBER| and |MAXNUMBER| markers in this entry come back from GetText as they
		/// are.
		/// </summary>
		internal const int TextIDSPamScoreRangeMinMax = 35;
		internal const int TextIDOnlyWhenFilterNameHasAcceptedTheEmail = 36;
		internal const int TextIDOnlyWhenFilterNameHasBlockedTheEmail = 37;

		/// <summary>
		/// There are 38 entries, indexes 0 to 37. Entry 3 is two literals joined with +, so it
		/// counts as a single element.
		/// </summary>
		internal static readonly  string[] TEXT =
				{ 
					 "Create new policy" 
					,"Delete current policy"
					,"Current policy"
					,"|PRODUCT NAME| works through the use of policies.|br|A policy contains the individual filter settings, and defines which actions that should be applied to the e-mail when an e-mail is accepted or blocked." + "|BR|Each mailbox is assigned a policy and thus defines how inbound e-mails to the mailbox should be processed."
					,"Filter settings"
					,"Accept actions"
					,"Block actions"
					,"Mailboxes"

					,"Enter the name of the new policy"
					,"Name of new policy"

					,"No policy actions available to add"
					,"Choose policy action to add"
					,"Configuration"
					
					,"Policies"
					,"|SOLUTION COMPANY NAME| Policies"
					,"Configure the individual filter settings, and which actions that should be applied to e-mails when processed"

					,"Search for policy by mailbox"
					,"Import Users to this Policy"

					,	"No mail filters available to add"
					,	"Choose mail filter to add"
					,	"Advanced configuration"
					
					,	"Create new policy action range"
					,	"Create empty policy action range"
					,	"Copy policy action settings from standard policy action list"
					,	"Copy policy action settings from an existing policy action range"
					,	"Spam score range"
					,	"Minimum spam score"
					,	"Maximum spam score"

					,	"A policy action range is a way to group a number of Policy Actions that should be applied to e-mails with a specific spam score.|BR|It is possible to refine this range by defining that a given policy range should only be applied if a specific filter has been the cause of the spam score."
					,	"Copy policy action settings"
					,	"Only apply this policy action range if an e-mail has been blocked by the following mail filter"
					,	"Only apply this policy action range if an e-mail has been accepted by the following mail filter"
					,	"Apply to all mail filters"

					,	"No policy action ranges defined. Please click the \"|CREATENEWPOLICYACTIONRANGE|\" button to create a new policy action range."
					,	"Configure range"
					,	"Spam score range [|MINNUMBER| - |MAXNUMBER|]"
					,	"Only when |FILTERNAME| has accepted the e-mail"
					,	"Only when |FILTERNAME| has blocked the e-mail"


             };

		public static string GetText(int languageID, int textID)
		{
			// textID must lie in 0..37 because TEXT[textID] is read as the fallback before any
			// lookup.
			string s = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

			if (textID == TextIDPolicyActionRangeDescription)
			{
				// Any {0} in the looked-up text for ID 28 becomes two HTML line breaks. A text
				// with no {0} passes through string.Format unchanged.
				s = string.Format(s, "<br/><br/>");
			}
			else if (textID == TextIDNoPolicyActionRangeDefinedDescription)
			{
				// {0} in the text for ID 33 receives the resolved caption of ID 21, which is the
				// "Create new policy action range" button. The recursion stops after one level
				// because ID 21 has no special case.
				s = string.Format(s, GetText(languageID, TextIDCreateNewPolicyActionRange));
			}
					

			return s;
		}
	}
}
