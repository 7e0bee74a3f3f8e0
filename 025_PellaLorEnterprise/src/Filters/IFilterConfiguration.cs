/*
 * Declares a disposable filter configuration for one user group, loaded, read and replaced as
 * DataSets, with switches for the filter and post-filter passes.
 */
using System;
using System.Data;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Summary for IFilterConfiguration.
	/// </summary>
	public interface IFilterConfiguration : IDisposable
	{
		void LoadSettings();

		DataSet GetSettings();

		void SetSettings(DataSet newSettings);

		bool DoFilterMessage { get; set; }

		bool DoPostFilterMessage { get; set; }

        int UserGroupID { get; }
	}
}
