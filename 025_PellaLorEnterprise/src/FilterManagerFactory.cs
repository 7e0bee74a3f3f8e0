using System.Collections;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Hands out the process's filter manager of each kind, made on first use.
	/// </summary>
	public sealed class FilterManagerFactory
	{
		private static readonly Hashtable _managers = new Hashtable();

		private FilterManagerFactory()
		{
		}

		public static IFilterManager GetFilterManager(FilterManagerType type)
		{
			lock (_managers.SyncRoot)
			{
				IFilterManager manager = _managers[type] as IFilterManager;
				if (manager == null)
				{
					manager = new FilterManager(type);
					_managers[type] = manager;
				}
				return manager;
			}
		}
	}
}
