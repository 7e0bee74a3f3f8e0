/*
 * Reads typed settings from an XML string whose top element is Root. GetSection selects the Root
 * children with a given name and wraps each in a ConfigurationFileSection. The getters of that
 * section read child elements as trimmed text, and fall back to a default only when the child is
 * absent. A missing section is appended as an empty element and marks the manager changed. The
 * constructor creates a Mutex named after the file and calls AcquireMutex on it. Dispose disposes
 * that Mutex.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PellaLor.Common.IO;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Data
{
	public sealed class ConfigurationFileManager : IDisposable
	{
		#region types

		public sealed class ConfigurationFileSection
		{
			private readonly ConfigurationFileManager _manager;
			private readonly XmlNode                  _sectionNode;

			internal ConfigurationFileSection(XmlNode sectionNode, ConfigurationFileManager manager)
			{
				_sectionNode = sectionNode;
				_manager     = manager;
			}

			#region public interface

			public string GetString(string name, string defaultValue)
			{
				return GetValue(name, defaultValue);
			}

			public bool GetBoolean(string name, bool defaultValue)
			{
				// An empty element gives an empty string, not null, so the default is not used and
				// Convert.ToBoolean throws FormatException. Only "true" or "false" in any letter
				// case converts.
				var value = GetValue(name, null);
				if (value == null)
				{
					return defaultValue;
				}

				return Convert.ToBoolean(value);
			}

			public int GetInt32(string name, int defaultValue)
			{
				// As with GetBoolean, only a missing element yields the default. Text such as "12"
				// converts to 12. Empty or non-numeric text throws FormatException, and values
				// beyond the Int32 range throw OverflowException.
				var value = GetValue(name, null);
				if (value == null)
				{
					return defaultValue;
				}

				return Convert.ToInt32(value);
			}

			#endregion

			#region private helpers

			private string GetValue(string name, string defaultValue)
			{
				// name is an XPath expression evaluated relative to the section element, and only
				// the first match is read; e.g. "Port" reads the first Port child.
				var node = _sectionNode.SelectSingleNode(name);
				if (node == null)
				{
					return defaultValue;
				}

				return node.InnerText.Trim();
			}

			#endregion
		}

		#endregion

		#region private data

		private readonly string     _filename;
		private          Mutex      _mutex;
		private          bool       _hasBeenChanged;
		private          XmlDocument _document;
		private readonly bool        _readonly;

		#endregion

		#region public interface

		public ConfigurationFileManager(string filename, string xmlData)
		{
			_readonly = true;
			_filename = filename;
			// Spaces, backslashes, dots and colons become underscores, e.g. "C:\cfg\app.xml" gives
			// the name "C__cfg_app_xml".
			_mutex    = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
			_mutex.AcquireMutex();

			LoadXMLDocument(xmlData);
		}

		~ConfigurationFileManager()
		{
			Dispose(false);
		}

		private void LoadXMLDocument(string xmlData)
		{
			// Parse errors are caught and leave an empty document. SectionExist then returns
			// false, and GetSection throws its wrapped exception because no Root element is found.
			_document =  new XmlDocument();
			try
			{
				_document.LoadXml(xmlData);
			}
			catch (Exception e)
			{
			}
		}
        

		private bool HasBeenChanged
		{
			set { _hasBeenChanged = value; }
		}

		public bool SectionExist(string sectionName)
		{
			// Only direct children of the Root element with the given name count.
			var rootNode = _document.SelectSingleNode("/Root");
			if (rootNode != null)
			{
				var sectionNodeList = rootNode.SelectNodes(sectionName);
				return sectionNodeList.Count > 0;
			}

			return false;
		}

		public List<ConfigurationFileSection> GetSection(string sectionName)
		{
			try
			{
				var rootNode = _document.SelectSingleNode("/Root");

				var sectionNodeList = rootNode.SelectNodes(sectionName);
				if (sectionNodeList.Count == 0)
				{
					HasBeenChanged = true;
					// The new element has no text, so getters on it return their defaults. The
					// recursive call then finds it and returns a one-item list, e.g. an absent
					// "Logging" becomes <Logging/>.
					rootNode.AppendChild(_document.CreateNode(XmlNodeType.Element, sectionName, _document.NamespaceURI));
					return GetSection(sectionName);
				}

				var result = new List<ConfigurationFileSection>();
				foreach (XmlNode node in sectionNodeList)
				{
					result.Add(new ConfigurationFileSection(node, this));
				}

				return result;
			}
			catch (Exception e)
			{
				// Any failure, including a missing Root element, surfaces as this exception with
				// the original as inner exception.
				throw new Exception("ConfigurationFileManager :: GetSection :: Failed", e);
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// _mutex is set to null at the end, so a second Dispose, or the finalizer after
			// Dispose, does nothing. The finalizer reaches the same code through Dispose(false).
			if (_mutex != null)
			{
				if (_hasBeenChanged && !_readonly)
				{
					// The old file is removed before saving; its ".backup" copy is restored if the save fails.
					bool hasBackup = FileHelper.FileExists(_filename);
					if (hasBackup)
					{
						System.IO.File.Copy(_filename, _filename + ".backup", true);
					}
					FileHelper.FileDelete(_filename);
					try
					{
						_document.Save(_filename);
					}
					catch (Exception)
					{
						if (hasBackup)
						{
							System.IO.File.Copy(_filename + ".backup", _filename, true);
						}
						throw;
					}
				}
				_mutex.Dispose();
				_mutex = null;
				GC.SuppressFinalize(this);
			}
		}

		#endregion
	}
}
