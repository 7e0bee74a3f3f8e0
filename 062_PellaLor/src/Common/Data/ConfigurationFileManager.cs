/*
 * Manages one XML configuration file in which sections are child elements of Root and values are
 * child elements of a section. The constructor acquires a Mutex named after the file path and
 * loads the document. Callers then fetch sections with GetSection or its Try variants and read or
 * write values through ConfigurationFileSection. They must call Dispose, which saves changes (only
 * for the file-loading constructor) and disposes the mutex. Any write, and any section created on
 * demand, marks the manager as changed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Threading;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Data
{
	[ComVisible(false)]
	public sealed class ConfigurationFileManager : IDisposable
	{
		readonly string _filename;
		Mutex _mutex;
		bool _hasBeenChanged;
		XmlDocument _document;
		readonly bool _readonly;

		[ComVisible(false)]
		public sealed class ConfigurationFileSection
		{
			/// <summary>
			/// Kept only so SetValue can mark the whole file as changed.
			/// </summary>
			readonly ConfigurationFileManager _manager;
			readonly XmlNode _sectionNode;

			internal ConfigurationFileSection(XmlNode sectionNode, ConfigurationFileManager manager)
			{
				_sectionNode = sectionNode;
				_manager = manager;
			}

			/// <summary>
			/// name is evaluated as an XPath expression relative to the section. The first match's
			/// text is returned with surrounding whitespace trimmed.
			/// </summary>
			string GetValue(string name, string defaultValue)
			{
				XmlNode node = _sectionNode.SelectSingleNode(name);

				if (node == null)
				{
					return defaultValue;
				}
				else
				{
					return node.InnerText.Trim();
				}
			}

			/// <summary>
			/// A missing element is created in the document's namespace and appended, so setting
			/// "Port" twice updates one element rather than adding a second.
			/// </summary>
			public void SetValue(string name, string value)
			{
				XmlNode node = _sectionNode.SelectSingleNode(name);

				if (node == null)
				{
					node = _sectionNode.OwnerDocument.CreateNode(XmlNodeType.Element, name, _sectionNode.OwnerDocument.NamespaceURI);
					_sectionNode.AppendChild(node);
				}

				node.InnerText = value;

				_manager.HasBeenChanged = true;
			}			

			public string GetString(string name, string defaultValue)
			{
				return GetValue(name, defaultValue);
			}

			/// <summary>
			/// Only "true" and "false" (in any case) convert. Anything else, including an empty
			/// element, throws FormatException.
			/// </summary>
			public bool GetBoolean(string name, bool defaultValue)
			{
				string val = GetValue(name, null);

				if (val == null)
				{	return defaultValue;	}
				else
				{	return Convert.ToBoolean(val);	}
			}
			
			public Int32 GetInt32(string name, Int32 defaultValue)
			{
				string val = GetValue(name, null);

				if (val == null)
				{	return defaultValue;	}
				else
				{	return Convert.ToInt32(val);	}
			}

			public void SetValue(string name, Int32 value)
			{
				SetValue(name, Convert.ToString(value));
			}
		}

		public ConfigurationFileManager(string filename)
		{
			_readonly = false;
			_filename = filename;
			// The mutex name is the file path with spaces, backslashes, dots and colons replaced
			// by underscores, so two managers on the same path use the same name. The mutex is
			// held until Dispose.
			_mutex = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
			_mutex.AcquireMutex();

			LoadXMLDocument();
		}

		/// <summary>
		/// Loads from the given XML text instead of the file, and _readonly makes Dispose skip
		/// saving even after changes. Parse errors are swallowed, which can leave a document
		/// without Root.
		/// </summary>
		public ConfigurationFileManager(string filename, string xmlData)
		{
			_readonly = true;
			_filename = filename;
			_mutex = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
			_mutex.AcquireMutex();

			LoadXMLDocument(xmlData);
		}

		~ConfigurationFileManager()
		{
			Dispose(false);
		}

		void LoadXMLDocument(string xmlData)
		{
			_document = new XmlDocument();
			_document.XmlResolver = null;

			try
			{
				_document.LoadXml(xmlData);
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// A missing file starts a new document with a declaration and an empty Root, marked as
		/// changed so Dispose writes it. A file that fails to parse is replaced from its ".backup"
		/// copy and loaded again. If there is no backup or the second load also fails, a fatal
		/// error is logged.
		/// </summary>
		void LoadXMLDocument()
        {
            bool result = true;
            _document = new XmlDocument();
            _document.XmlResolver = null;

            try
            {
                if (!FileHelper.FileExists(_filename))
                {
                    HasBeenChanged = true;
                    _document.AppendChild(_document.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
                    _document.AppendChild(_document.CreateNode(XmlNodeType.Element, "Root", _document.NamespaceURI));
                }
                else
                {
                    bool success = true;

                    try
                    {
                        _document.Load(_filename);
                    }
                    catch (Exception)
                    {
                        if (FileHelper.FileExists(_filename + ".backup") && FileHelper.FileCopy(_filename + ".backup", _filename, true))
                        {
                            _document.Load(_filename);
                        }
                        else
                        {
                            success = false;
                        }
                    }

                    if (!success)
                    {
                        result = false;
                    }
                }
            }
            catch (Exception) { result = false; }
            finally { if (!result && ExceptionLog.Enabled) { ExceptionLog.Publish("Failed to load " + _filename, ExceptionLevelEnum.Fatal); } }
        }

		bool HasBeenChanged
		{
			set
			{
				_hasBeenChanged = value;
			}
		}

		/// <summary>
		/// Unlike GetSection, this only checks and never creates the section. It returns false when
		/// the document has no Root.
		/// </summary>
		public bool SectionExist(string sectionName)
		{
			XmlNode rootNode = _document.SelectSingleNode("/Root");

			if (rootNode != null)
			{
				XmlNodeList nodeList = rootNode.SelectNodes(sectionName);

				return (nodeList.Count != 0);
			}
			else
			{	return false;	}
		}

		/// <summary>
		/// GetSection adds a missing section before returning, so a successful call has an entry at
		/// index 0.
		/// </summary>
		public bool TryGetFirstSection(string sectionName, out ConfigurationFileSection section)
		{
			List<ConfigurationFileSection> sectionList;

			if (TryGetSection(sectionName, out sectionList))
			{
				section = sectionList[0];
				return true;
			}
			else
			{
				section = null;
				return false;
			}
		}

		public bool TryGetSection(string sectionName, out List<ConfigurationFileSection> sectionList)
		{
			try
			{
				sectionList = this.GetSection(sectionName);

				return true;
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled) { ExceptionLog.Publish(e, ExceptionLevelEnum.Medium); }

				sectionList = null;
				
				return false;
			}
		}

		/// <summary>
		/// A missing section is appended to Root, and the method calls itself again to wrap the new
		/// node. Any error, such as a document without Root, is rethrown wrapped in a general
		/// Exception.
		/// </summary>
		public List<ConfigurationFileSection> GetSection(string sectionName)
		{
			try
			{
				XmlNode rootNode = _document.SelectSingleNode("/Root");

				XmlNodeList nodeList = rootNode.SelectNodes(sectionName);

				if (nodeList.Count == 0)
				{
					HasBeenChanged = true;
					rootNode.AppendChild(_document.CreateNode(XmlNodeType.Element, sectionName, _document.NamespaceURI));
					return GetSection(sectionName);
				}
				else
				{
					List<ConfigurationFileSection> sectionList = new List<ConfigurationFileSection>();

					foreach (XmlNode node in nodeList)
					{
						sectionList.Add(new ConfigurationFileSection(node, this));
					}

					return sectionList;
				}
			}
			catch (Exception e)
			{
				throw new Exception("ConfigurationFileManager :: GetSection :: Failed", e);
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// A null _mutex marks the manager as disposed, so later calls do nothing. Saving happens
		/// only when something changed and the manager was built from a file. The finalizer takes
		/// this same path with disposing false.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (_mutex != null)
			{
				if (_hasBeenChanged && !_readonly)
				{
					// The old file is copied to ".backup" before the save and restored from it if the
					// save fails.
					bool hasBackup = FileHelper.FileExists(_filename) && FileHelper.FileCopy(_filename, _filename + ".backup", true);
					FileHelper.FileDelete(_filename);
					try
					{
						_document.Save(_filename);
					}
					catch (Exception)
					{
						if (hasBackup)
						{
							FileHelper.FileCopy(_filename + ".backup", _filename, true);
						}
						throw;
					}
				}

				_mutex.Dispose();
				_mutex = null;
				GC.SuppressFinalize(this);
			}
		}
	}
}
