/*
 * Holds an XML configuration document in memory under a named mutex and hands out its sections as
 * readers of their child elements. The constructor takes the mutex before it parses the given XML
 * and keeps it until Dispose or the finalizer runs, so a second manager for the same file name
 * waits until the first is disposed. Sections are child elements of /Root. Asking for a section
 * that is missing adds it and marks the document as changed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using PellaLor.Common.Threading;
using PellaLor.Common.IO;

namespace PellaLor.Common.Data
{
	public sealed class ConfigurationFileManager : IDisposable
	{
		#region Members
		private readonly String _filename;
		private Mutex _mutex;
		private bool _hasBeenChanged;
		private XmlDocument _document;
		private readonly bool _readonly;
		#endregion

		#region Construction

		/// <summary>
		/// Build a new ConfigurationManager
		/// </summary>
		/// <param name="filename">the filename of the local system</param>
		/// <param name="xmlData">the xml data to load</param>
		public ConfigurationFileManager(String filename, String xmlData)
		{
			// Every instance built by this constructor is read-only, so Dispose does not write the
			// document back to the file.
			_readonly = true;
			_filename = filename;
			// The mutex name is the file name with spaces, backslashes, dots and colons turned
			// into underscores: C:\cfg\a.xml gives C__cfg_a_xml.
			_mutex = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
			_mutex.AcquireMutex();
			LoadXMLDocument(xmlData);
		}

		~ConfigurationFileManager()
		{
			Dispose(false);
		}
		#endregion

		#region Private methods
		private void LoadXMLDocument(String xmlData)
		{
			_document = new XmlDocument();
			_document.XmlResolver = null;
			try
			{
				// XML that fails to parse leaves an empty document, so SectionExist returns false
				// and GetSection throws.
				_document.LoadXml(xmlData);
			}
			catch(Exception)
			{
				//ignore this exception...
			}
		}

		private bool HasBeenChanged
		{
			set { _hasBeenChanged = value; }
		}
		#endregion

		#region General public methods

		public bool SectionExist(String sectionName)
		{
			XmlNode root = _document.SelectSingleNode("/Root");
			if (root != null)
			{
				XmlNodeList sections = root.SelectNodes(sectionName);
				return sections.Count != 0;
			}
			return false;
		}

		public List<ConfigurationFileSection> GetSection(String sectionName)
		{
			try
			{
				XmlNode root = _document.SelectSingleNode("/Root");
				XmlNodeList sections = root.SelectNodes(sectionName);
				XmlNode section;
				if (sections.Count == 0)
				{
					HasBeenChanged = true;
					section = _document.CreateNode(XmlNodeType.Element, sectionName, _document.NamespaceURI);
					root.AppendChild(section);
					// The recursive call now finds the new element and returns it as the only
					// section.
					return GetSection(sectionName);
				}
				List<ConfigurationFileSection> sectionList = new List<ConfigurationFileSection>();
				foreach (XmlNode node in sections)
				{
					sectionList.Add(new ConfigurationFileSection(node, this));
				}
				return sectionList;
			}
			catch (Exception ex)
			{
				// This is also raised when the document has no /Root element, because root is then
				// null.
				Exception newEx = new Exception("ConfigurationFileManager :: GetSection :: Failed", ex);
				throw newEx;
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
			if (_mutex != null)
			{
				//save if changed
				if (_hasBeenChanged && !_readonly)
				{
					// When the document is saved, the old file is first copied to .backup and
					// deleted, and then the document is written; if the save fails, the backup is
					// copied back and the exception is rethrown.
					bool hasBackup = System.IO.File.Exists(_filename);
					if (hasBackup)
					{
						System.IO.File.Copy(_filename, _filename + ".backup", true);
					}
					// just in case we dont overwrite ...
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
				// Clearing the mutex makes a second Dispose, or the finalizer after Dispose, do
				// nothing.
				_mutex.Dispose();
				_mutex = null;
				GC.SuppressFinalize(this);
			}
		}
		#endregion
		#region Inner type
		public sealed class ConfigurationFileSection
		{
			private readonly ConfigurationFileManager _manager;
			private readonly XmlNode _sectionNode;

			internal ConfigurationFileSection(XmlNode sectionNode, ConfigurationFileManager manager)
			{
				_sectionNode = sectionNode;
				_manager = manager;
			}

			private String GetValue(String name, String defaultValue)
			{
				XmlNode setting = _sectionNode.SelectSingleNode(name);
				if (setting == null)
				{
					return defaultValue;
				}
				// An element that is present but empty yields an empty string instead of the
				// default, and GetBoolean and GetInt32 then fail to convert it.
				return setting.InnerText.Trim();
			}

			public String GetString(String name, String defaultValue)
			{
				return GetValue(name, defaultValue);
			}

			public bool GetBoolean(String name, bool defaultValue)
			{
				String value = GetValue(name, null);
				if (value == null)
				{
					return defaultValue;
				}
				// Convert.ToBoolean accepts only true or false, in any letter case; "1" throws
				// FormatException.
				return Convert.ToBoolean(value);
			}

			public int GetInt32(String name, int defaultValue)
			{
				String value = GetValue(name, null);
				if (value == null)
				{
					return defaultValue;
				}
				return Convert.ToInt32(value);
			}
		}
		#endregion
	}
}
