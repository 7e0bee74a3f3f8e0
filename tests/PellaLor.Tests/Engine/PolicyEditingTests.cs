using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Filter.AddressCount;
using PellaLor.Common.Policy.Settings;
using Xunit;

namespace PellaLor.Tests.Engine
{
	/// <summary>
	/// The policy edits of the administration server (044 EnterpriseAdministration, which the sites call): through the
	/// policy manager and the running policy, saved in the policy list and run from it.
	/// </summary>
	[Collection("Process state")]
	public class PolicyEditingTests
	{
		private static readonly Guid OUTBOUND_ADDRESS_COUNT_FILTER = new Guid("{937EE118-526A-48BD-B40F-99609D8FDA9B}");

		[Fact]
		public void ANewPolicyCopiesItsSourceAnEditedFilterListIsSavedAndOnlyAUsergroupsOwnPolicyOtherThanItsDefaultIsDeleted()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				PolicySettings source = harness.NewDefaultPolicy();
				AddressCountFilterSettings settings = new AddressCountFilterSettings();
				settings.MailToThresholdCount = 3;
				source.GetMailFilterSettings(MailDirectionEnum.Outbound).Add(new PolicyMailFilterSettings(OUTBOUND_ADDRESS_COUNT_FILTER, MailFilterLicenseTypeRequiredEnum.AntiSpam, settings));
				harness.SetPolicy(source);

				Guid usergroup = PluginUsergroupConstants.DEFAULT_USERGROUPID;
				Guid copyGuid = PolicyManager.Current.CreateNewPolicy("Copy", usergroup, source.PolicyGuid);
				Policy copy = (Policy)PolicyManager.Current.GetPolicy(copyGuid);
				IMailFilter copiedFilter = copy.GetMailFilter(OUTBOUND_ADDRESS_COUNT_FILTER, MailDirectionEnum.Outbound);
				Assert.Equal(3, ((AddressCountFilterSettings)copiedFilter.GetSettings()).MailToThresholdCount);
				Assert.False(copy.IsDefault);

				// the filter leaves the copy's list; the source keeps its own
				copy.DeleteMailFilter(OUTBOUND_ADDRESS_COUNT_FILTER, MailDirectionEnum.Outbound);
				PolicySettingsListEx list = PolicyManager.Current.GetPolicyList();
				copy.UpdatePolicyInPolicyList(list);
				PolicyManager.Current.SetPolicyList(list);
				Assert.Empty(PolicyManager.Current.GetPolicyList().GetPolicy(copyGuid).GetMailFilterSettings(MailDirectionEnum.Outbound));
				Assert.Null(PolicyManager.Current.GetPolicy(copyGuid).GetMailFilter(OUTBOUND_ADDRESS_COUNT_FILTER, MailDirectionEnum.Outbound));
				Assert.NotNull(PolicyManager.Current.GetPolicy(source.PolicyGuid).GetMailFilter(OUTBOUND_ADDRESS_COUNT_FILTER, MailDirectionEnum.Outbound));

				Assert.False(PolicyManager.Current.DeletePolicy(source.PolicyGuid, usergroup));
				Assert.False(PolicyManager.Current.DeletePolicy(copyGuid, Guid.NewGuid()));
				Assert.True(PolicyManager.Current.DeletePolicy(copyGuid, usergroup));
				Assert.Null(PolicyManager.Current.GetPolicy(copyGuid));
			}
		}
	}
}
