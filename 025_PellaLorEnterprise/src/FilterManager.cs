using System;
using System.Collections;
using System.IO;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// The filter plug-ins of the engine: the ISPAMfilter classes of the assemblies in the Filters folder beside the
	/// engine's assemblies (found as the data manager finds its providers in Data), each known by its module GUID, run
	/// in the order of their DefaultFilterOrder until an order is set.
	/// </summary>
	internal sealed class FilterManager : IFilterManager
	{
		private struct FilterInfo
		{
			public string TypeName;
			public string Filename;
			public int DefaultOrder;
		}

		private readonly FilterManagerType _type;
		private readonly object _syncObject = new object();
		private Hashtable _filters = new Hashtable();
		private Guid[] _processingOrder = new Guid[0];

		internal FilterManager(FilterManagerType type)
		{
			_type = type;
			Reload();
		}

		public Guid[] FilterProcessingOrder
		{
			get
			{
				lock (_syncObject)
				{
					return (Guid[])_processingOrder.Clone();
				}
			}
			set
			{
				lock (_syncObject)
				{
					// only filters that are here; the others keep their default place behind them
					ArrayList order = new ArrayList();
					foreach (Guid guid in value)
					{
						if (_filters.ContainsKey(guid) && !order.Contains(guid))
						{
							order.Add(guid);
						}
					}
					foreach (Guid guid in _processingOrder)
					{
						if (!order.Contains(guid))
						{
							order.Add(guid);
						}
					}
					_processingOrder = (Guid[])order.ToArray(typeof(Guid));
				}
			}
		}

		/// <summary>Looks for the filters in the Filters folder again.</summary>
		public void Reload()
		{
			Hashtable filters = new Hashtable();
			using (AssemblyInspector inspector = new AssemblyInspector(Path.Combine(Configuration.AssemblyPath, "Filters"), typeof(ISPAMfilter)))
			{
				inspector.PerformSearch();
				foreach (AssemblyInspector.AssemblyInformation assembly in inspector.FoundAssemblies)
				{
					foreach (string typeName in assembly.TypeNames)
					{
						try
						{
							IFilter filter = AssemblyInspector.CreateInstance(typeName, assembly.Filename) as IFilter;
							if (filter == null)
							{
								continue;
							}
							FilterInfo info = new FilterInfo();
							info.TypeName = typeName;
							info.Filename = assembly.Filename;
							info.DefaultOrder = filter.DefaultFilterOrder;
							filters[filter.ModuleGUID] = info;
							if (filter is IDisposable)
							{
								((IDisposable)filter).Dispose();
							}
						}
						catch (Exception ex)
						{
							ExceptionManager.Publish(new Exception("The filter " + typeName + " could not be loaded", ex), EXCEPTION_LOG_LEVEL.Important);
						}
					}
				}
			}

			Guid[] guids = new Guid[filters.Count];
			int[] orders = new int[filters.Count];
			int index = 0;
			foreach (DictionaryEntry entry in filters)
			{
				guids[index] = (Guid)entry.Key;
				orders[index++] = ((FilterInfo)entry.Value).DefaultOrder;
			}
			Array.Sort(orders, guids);

			lock (_syncObject)
			{
				_filters = filters;
				_processingOrder = guids;
			}
		}

		/// <summary>A new instance of the filter of this module GUID; null when no such filter is here.</summary>
		public IFilter NewInstanceOf(Guid pFilterGuid)
		{
			object info;
			lock (_syncObject)
			{
				info = _filters[pFilterGuid];
			}
			if (info == null)
			{
				return null;
			}
			return AssemblyInspector.CreateInstance(((FilterInfo)info).TypeName, ((FilterInfo)info).Filename) as IFilter;
		}

		public void ReleaseInstanceOf(Guid pFilterGuid, IFilter pFilter)
		{
			if (pFilter is IDisposable)
			{
				((IDisposable)pFilter).Dispose();
			}
		}

		public void Dispose()
		{
			lock (_syncObject)
			{
				_filters.Clear();
				_processingOrder = new Guid[0];
			}
		}
	}
}
