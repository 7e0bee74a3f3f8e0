using PellaLor.Common.UserDirectory;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using Xunit;

namespace PellaLor.Tests.UserDirectory
{
	public class ActiveDirectoryUsergroupCriteriaTests
	{
		private static IUsergroupCriteria Criteria(EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum evaluationType, UserTypeEnum[] userTypes, params string[] units)
		{
			ActiveDirectoryUnitInformation[] criterias = new ActiveDirectoryUnitInformation[units.Length];
			for (int i = 0; i < units.Length; i++)
				criterias[i] = new ActiveDirectoryUnitInformation(units[i], units[i], new[] { "organizationalUnit" });
			EnterpriseActiveDirectoryUsergroupCriteriaEx criteria = new EnterpriseActiveDirectoryUsergroupCriteriaEx();
			criteria.EvaluationType = evaluationType;
			criteria.UserTypes = userTypes;
			criteria.LDAPCriterias = criterias;
			return criteria;
		}

		[Fact]
		public void AUserJoinsTheUsergroupOfTheUnitItSitsInOrBelow()
		{
			// the user directory asks with the user's ADsPath and type
			IUsergroupCriteria sales = Criteria(EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.Equals, null, "OU=Sales,DC=corp,DC=local");
			Assert.True(sales.Evaluate(new object[] { "CN=Ann Lee,OU=Sales,DC=corp,DC=local", UserTypeEnum.User }));
			Assert.False(sales.Evaluate(new object[] { "CN=Bob,OU=Europe,OU=Sales,DC=corp,DC=local", UserTypeEnum.User }));
			Assert.False(sales.Evaluate(new object[] { "CN=Ann Lee", UserTypeEnum.User }));

			IUsergroupCriteria domain = Criteria(EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.EndsWith, null, "DC=corp,DC=local");
			Assert.True(domain.Evaluate("CN=Bob,OU=Europe,OU=Sales,DC=corp,DC=local"));
			// the user's own name is no unit: a user named like the domain is not in it
			Assert.False(domain.Evaluate("CN=dc=corp,DC=other,DC=local"));
		}

		[Fact]
		public void OnlyTheListedUserTypesJoinUnlessAllAreTaken()
		{
			IUsergroupCriteria mailboxes = Criteria(EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.EndsWith, new[] { UserTypeEnum.User, UserTypeEnum.SharedMailbox }, "DC=corp,DC=local");
			Assert.True(mailboxes.Evaluate(new object[] { "CN=Team,OU=Shared,DC=corp,DC=local", UserTypeEnum.SharedMailbox }));
			Assert.False(mailboxes.Evaluate(new object[] { "CN=Printers,OU=Groups,DC=corp,DC=local", UserTypeEnum.DistributionGroup }));

			IUsergroupCriteria everyone = Criteria(EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.EndsWith, EnterpriseActiveDirectoryUsergroupCriteriaEx.ALL_USERTYPES, "DC=corp,DC=local");
			Assert.True(everyone.Evaluate(new object[] { "CN=Printers,OU=Groups,DC=corp,DC=local", UserTypeEnum.DistributionGroup }));
		}
	}
}
