/*
 * Builds one user group's policy list for the page: the internal constructor wraps each
 * PolicySettings in a PolicyData, sorts the results by name and stores them as an array with the
 * group's ID and name. The public parameterless constructor sets no field, so Policies is null and
 * UsergroupID is Guid.Empty on such an instance.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Policy.Settings;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	public sealed class PolicyListData
	{
		private readonly PolicyData[] _policies;
		private readonly Guid _usergroupID;
		private readonly string _usergroupName;

		public Guid UsergroupID
		{
			get { return _usergroupID; }
		}

		public string UsergroupName
		{
			get { return _usergroupName; }
		}

		public PolicyData[] Policies
		{
			get { return _policies; }
		}

		public PolicyListData()
		{
		}

		internal PolicyListData(Guid usergroupID, string usergroupName, List<PolicySettings> list)
		{
			List<PolicyData> pld = new List<PolicyData>();
			// A null list throws here; an empty list gives an empty Policies array.
			foreach (PolicySettings ps in list)
			{
				pld.Add(new PolicyData(ps));
			}
			// Invariant-culture comparison keeps the name order the same whatever culture the
			// server runs under; List.Sort is not stable, so policies with equal names may come
			// out in either order.
			pld.Sort(delegate(PolicyData pd1, PolicyData pd2) { return String.Compare(pd1.Name, pd2.Name, StringComparison.InvariantCulture); });
			_policies = pld.ToArray();
			_usergroupID = usergroupID;
			_usergroupName = usergroupName;
		}
	}
}
