// Stands in for the Windows Update Agent's update session (WUApiLib's UpdateSession coclass) and
// what it hands out. The agent's updates are the ones the run sets up in a folder: the environment
// variable WUA_DATA_PATH names it; unset, it is the folder of this assembly (bin/WUA). In it,
// Updates.xml lists the updates the agent knows, installed or not:
//
//   <Updates>
//     <Update Title="Security Update for Windows (KB4012212)" Description="A security issue ..."
//             SupportUrl="http://support.example/kb/4012212" MsrcSeverity="Critical"
//             IsInstalled="0" IsHidden="0" BrowseOnly="0" />
//   </Updates>
//
// (IsInstalled, IsHidden and BrowseOnly are 0 or 1, 0 when left out; no file: no updates), and
// Services.txt the IDs of the update services registered with the agent, one a line (see
// UpdateServiceManagerClass.cs). A search answers the updates whose flags match every term of its
// criteria ("IsInstalled=0 And IsHidden=0 And BrowseOnly=0"); a criteria the agent cannot read
// throws the agent's COMException WU_E_INVALID_CRITERIA. There is no update server: an online
// search reads the same file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.COM.WUA
{
	public class UpdateSessionClass : UpdateSession
	{
		/// <summary>The agent's error for a criteria it cannot read.</summary>
		internal const int WU_E_INVALID_CRITERIA = unchecked((int)0x80240032);

		private static readonly string[] CriteriaFlags = { "IsInstalled", "IsHidden", "BrowseOnly" };

		public uint UserLocale { get; set; }

		public IUpdateSearcher CreateUpdateSearcher()
		{
			return new UpdateSearcher();
		}

		/// <summary>The folder of the agent's updates and services.</summary>
		internal static string DataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("WUA_DATA_PATH");
				return String.IsNullOrEmpty(path) ? Path.GetDirectoryName(typeof(UpdateSessionClass).Assembly.Location) : path;
			}
		}

		private sealed class UpdateSearcher : IUpdateSearcher
		{
			public bool Online { get; set; }

			public bool IncludePotentiallySupersededUpdates { get; set; }

			public ISearchResult Search(string criteria)
			{
				Dictionary<string, string> terms = ParseCriteria(criteria);
				List<object> found = new List<object>();
				string file = Path.Combine(DataPath, "Updates.xml");
				if (File.Exists(file))
				{
					XmlDocument document = new XmlDocument();
					document.Load(file);
					foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Update"))
					{
						bool matches = true;
						foreach (KeyValuePair<string, string> term in terms)
						{
							string value = element.GetAttribute(term.Key);
							matches &= (value.Length == 0 ? "0" : value) == term.Value;
						}
						if (matches)
						{
							found.Add(new Update(element));
						}
					}
				}
				return new SearchResult(new Collection(found));
			}

			/// <summary>
			/// Reads "Flag=0|1" terms joined by "And" (in any case); any other term is no criteria the agent reads.
			/// </summary>
			private static Dictionary<string, string> ParseCriteria(string criteria)
			{
				Dictionary<string, string> terms = new Dictionary<string, string>();
				foreach (string term in Regex.Split(criteria ?? String.Empty, @"\s+and\s+", RegexOptions.IgnoreCase))
				{
					string[] parts = term.Split('=');
					if (parts.Length != 2 || Array.IndexOf(CriteriaFlags, parts[0].Trim()) == -1 || (parts[1].Trim() != "0" && parts[1].Trim() != "1"))
					{
						throw new COMException("Invalid search criteria: " + criteria, WU_E_INVALID_CRITERIA);
					}
					terms[parts[0].Trim()] = parts[1].Trim();
				}
				return terms;
			}
		}

		private sealed class SearchResult : ISearchResult
		{
			private readonly UpdateCollection _updates;

			public SearchResult(UpdateCollection updates)
			{
				_updates = updates;
			}

			public UpdateCollection Updates
			{
				get { return _updates; }
			}
		}

		private sealed class Update : IUpdate
		{
			private readonly XmlElement _element;

			public Update(XmlElement element)
			{
				_element = element;
			}

			public string Title
			{
				get { return _element.GetAttribute("Title"); }
			}

			public string Description
			{
				get { return _element.GetAttribute("Description"); }
			}

			public string SupportUrl
			{
				get { return _element.GetAttribute("SupportUrl"); }
			}

			/// <summary>Empty for an update without a severity, as the agent gives it.</summary>
			public string MsrcSeverity
			{
				get { return _element.GetAttribute("MsrcSeverity"); }
			}
		}

		/// <summary>The collection of updates or of services.</summary>
		internal sealed class Collection : UpdateCollection, UpdateServiceCollection
		{
			private readonly List<object> _items;

			public Collection(List<object> items)
			{
				_items = items;
			}

			public int Count
			{
				get { return _items.Count; }
			}

			public IEnumerator GetEnumerator()
			{
				return _items.GetEnumerator();
			}
		}
	}
}
