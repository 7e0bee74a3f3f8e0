// Stands in for the IIS 7 administration API (Microsoft.Web.Administration): the server manager over IIS's
// applicationHost.config, its sites and application pools and the configuration sections of a site. IIS is not installed
// here: the server manager finds no applicationHost.config, and every reading or change through it fails as the real API
// does then (FileNotFoundException); what was asked before that is held in memory only.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Web.Administration
{
	public enum ManagedPipelineMode
	{
		Integrated = 0,
		Classic = 1
	}

	public class ConfigurationElement
	{
		private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

		public object this[string attributeName]
		{
			get { object value; return _attributes.TryGetValue(attributeName, out value) ? value : null; }
			set { _attributes[attributeName] = value; }
		}
	}

	public class ConfigurationElementCollection : List<ConfigurationElement>
	{
		public ConfigurationElement CreateElement()
		{
			return new ConfigurationElement();
		}
	}

	public class ConfigurationSection : ConfigurationElement
	{
		public void SetAttributeValue(string attributeName, object value)
		{
			this[attributeName] = value;
		}

		public ConfigurationElementCollection GetCollection(string collectionName)
		{
			return new ConfigurationElementCollection();
		}
	}

	public class Configuration
	{
		public ConfigurationSection GetSection(string sectionPath, string locationPath)
		{
			throw ServerManager.NoIIS();
		}
	}

	public class Application
	{
		public string ApplicationPoolName { get; set; }
	}

	public class Site
	{
		private readonly List<Application> _applications = new List<Application> { new Application() };

		public string Name { get; internal set; }

		public bool ServerAutoStart { get; set; }

		public IList<Application> Applications
		{
			get { return _applications; }
		}

		public void Start()
		{
			throw ServerManager.NoIIS();
		}

		public void Stop()
		{
			throw ServerManager.NoIIS();
		}
	}

	public class SiteCollection
	{
		public Site this[string name]
		{
			get { throw ServerManager.NoIIS(); }
		}

		public Site Add(string name, string physicalPath, int port)
		{
			throw ServerManager.NoIIS();
		}

		public void Remove(Site element)
		{
			throw ServerManager.NoIIS();
		}
	}

	public class ApplicationPool
	{
		public ManagedPipelineMode ManagedPipelineMode { get; set; }

		public string ManagedRuntimeVersion { get; set; }
	}

	public class ApplicationPoolCollection
	{
		public ApplicationPool this[string name]
		{
			get { throw ServerManager.NoIIS(); }
		}

		public ApplicationPool Add(string name)
		{
			throw ServerManager.NoIIS();
		}

		public void Remove(ApplicationPool element)
		{
			throw ServerManager.NoIIS();
		}
	}

	public class ServerManager : IDisposable
	{
		private readonly SiteCollection _sites = new SiteCollection();
		private readonly ApplicationPoolCollection _applicationPools = new ApplicationPoolCollection();

		public SiteCollection Sites
		{
			get { return _sites; }
		}

		public ApplicationPoolCollection ApplicationPools
		{
			get { return _applicationPools; }
		}

		public Configuration GetApplicationHostConfiguration()
		{
			throw NoIIS();
		}

		public void CommitChanges()
		{
			throw NoIIS();
		}

		public void Dispose()
		{
		}

		/// <summary>The failure of the API where IIS's configuration is missing.</summary>
		internal static FileNotFoundException NoIIS()
		{
			string path = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv"), "config"), "applicationHost.config");
			return new FileNotFoundException("Filename: " + path + "\r\nError: Cannot read configuration file", path);
		}
	}
}
