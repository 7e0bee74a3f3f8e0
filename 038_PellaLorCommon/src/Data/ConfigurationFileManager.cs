using System;
using System.Collections.Generic;
using System.Xml;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// Manages XML Configuration File
    /// Singleton
    /// </summary>
    [CLSCompliant(false)]
    public sealed class ConfigurationFileManager : IDisposable
    {
        /// <summary>
        /// Configuration File PATH
        /// </summary>
        private readonly string _filename;
        /// <summary>
        /// Mutex
        /// </summary>
        private Mutex _mutex;
        /// <summary>
        /// Has to changes been made ?
        /// </summary>
        private bool _hasBeenChanged;
        /// <summary>
        /// XML Document maaged
        /// </summary>
        private XmlDocument _document;

        private readonly bool _readonly;

        /// <summary>
        /// Not supported
        /// </summary>
        private ConfigurationFileManager()
        {}

        /// <summary>
        /// Loads the XML configuration specified by filename.
        /// </summary>
        /// <param name="filename">The filename to be managed.</param>
        public ConfigurationFileManager(string filename)
        {
            _readonly = false;

            _filename = filename;
            // The lock name is the path with spaces, backslashes, dots and colons turned into
            // underscores. For example, "C:\Data\my config.xml" becomes "C__Data_my_config_xml",
            // so every manager for the same path uses the same lock.
            _mutex = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
            // The lock is taken before the file is read and is disposed only in Dispose, so an
            // instance holds it for its whole lifetime.
            _mutex.AcquireMutex();

            LoadXMLDocument();
        }

        /// <summary>
        /// Loads the XML configuration from the given data; changes are never saved.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="xmlData"></param>
        public ConfigurationFileManager(string filename, string xmlData)
        {
            _readonly = true;

            _filename = filename;
            // Same lock name as the file-backed constructor for this filename, even though this
            // instance never writes the file.
            _mutex = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
            _mutex.AcquireMutex();

            LoadXMLDocument(xmlData);
        }

        ~ConfigurationFileManager()
        {
            Dispose(false);
        }

        private void LoadXMLDocument(string xmlData)
        {
            _document = new XmlDocument();
            _document.XmlResolver = null;

            try
            {
                // A parse error is swallowed and the document stays empty with no Root.
                // SectionExist then returns false and GetSection throws.
                _document.LoadXml(xmlData);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the configuration file, or creates a new document if it does not exist.
        /// </summary>
        private void LoadXMLDocument()
        {
            // failed stays true when loading succeeds and is cleared on any load error. The
            // finally block logs a fatal entry only when it is false.
            bool failed = true;
            _document = new XmlDocument();
            _document.XmlResolver = null;
            try
            {
                // Check if file exist && Create Default Root if not
                if (!FileHelper.FileExists(_filename))
                {
                    // A new document counts as changed, so Dispose writes it to disk even if no
                    // value is ever set.
                    HasBeenChanged = true;

                    // Init and save new document
                    _document.AppendChild(_document.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
                    // Every lookup starts from "/Root", so this element name must match those
                    // queries.
                    _document.AppendChild(_document.CreateNode(XmlNodeType.Element, "Root", _document.NamespaceURI));
                }
                else
                {
                    // Load document to manipulate it
                    try
                    {
                        _document.Load(_filename);
                    }
                    catch(Exception)
                    {
                        // On a damaged file, the .backup copy overwrites the file and is loaded
                        // once. If that load also throws, the outer catch logs the failure.
                        if (FileHelper.FileExists(_filename + ".backup") && FileHelper.FileCopy(_filename + ".backup", _filename, true))
                        {
                            // Only one attempt
                            _document.Load(_filename);
                        }
                        else
                        {
                            // With no backup, the document is left empty.
                            failed = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                failed = false;
            }
            finally
            {
                if(!failed && ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish("Failed to load " + _filename, ExceptionLevelEnum.Fatal);
                }
            }
        }

        /// <summary>
        /// Setter only. The nested section class sets it after each edit, since a nested type can
        /// reach private members.
        /// </summary>
        private bool HasBeenChanged
        {
            set
            {
                _hasBeenChanged = value;
            }
        }
        
        public bool SectionExist(string sectionName)
        {
            XmlNode docNode = _document.SelectSingleNode("/Root");
            if (docNode != null)
            {
                // sectionName is an XPath expression relative to Root, not only a plain element
                // name.
                XmlNodeList sectionNodes = docNode.SelectNodes(sectionName);
                return sectionNodes.Count != 0;
            }
            return false;
        }

        /// <summary>
        /// Trygets the first element of section.
        /// </summary>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="section">The section.</param>
        /// <returns></returns>
        public bool TryGetFirstSection(string sectionName, out ConfigurationFileSection section)
        {
            List<ConfigurationFileSection> list;
            if (TryGetSection(sectionName, out list))
            {
                // The list is never empty here, because GetSection creates a missing section
                // before returning.
                section = list[0];
                return true;
            }

            section = null;
            return false;
        }

        /// <summary>
        /// Trygets the elements of section.
        /// </summary>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="sectionList">The section.</param>
        /// <returns></returns>
        public bool TryGetSection(string sectionName, out List<ConfigurationFileSection> sectionList)
        {
            try
            {
                // Since GetSection creates missing sections, false means the lookup or creation
                // threw. The error is logged and sectionList is null.
                sectionList = GetSection(sectionName);
                return true;
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
                }
            }
            sectionList = null;
            return false;
        }
        /// <summary>
        /// Returns a list of all nodes that fit the Section name
        /// </summary>
        /// <param name="sectionName">Name of the section.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">GetSection :: Failed</exception>
        public List<ConfigurationFileSection> GetSection(string sectionName)
        {
            try
            {
                XmlNode docNode = _document.SelectSingleNode("/Root");
                // docNode is null when loading left the document empty; the resulting exception is
                // wrapped below.
                XmlNodeList sectionNodes = docNode.SelectNodes(sectionName);

                // Create new one if not existing
                if (sectionNodes.Count == 0)
                {
                    HasBeenChanged = true;
                    docNode.AppendChild(_document.CreateNode(XmlNodeType.Element, sectionName, _document.NamespaceURI));
                    // This relies on sectionName being a plain element name, so the same
                    // expression matches the element just appended on the recursive call.
                    return GetSection(sectionName);
                }
                else
                {
                    List<ConfigurationFileSection> sections = new List<ConfigurationFileSection>();
                    foreach (XmlNode node in sectionNodes)
                    {
                        sections.Add(new ConfigurationFileSection(node, this));
                    }
                    return sections;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including bad XPath or a missing Root, surfaces as this one
                // wrapping exception.
                throw new Exception("ConfigurationFileManager :: GetSection :: Failed", ex);
            }
        }

        #region IDisposable
        ///<summary>
        ///Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        ///</summary>
        ///<filterpriority>2</filterpriority>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // _mutex doubles as the disposed flag, so a second Dispose does nothing.
            if (_mutex != null)
            {
                if (_hasBeenChanged)
                {
                    if (!_readonly)
                    {
                        // Save before dispose, keeping a copy of the previous file to restore if the save fails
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
                }

                _mutex.Dispose();
                _mutex = null;
                // Finalization is suppressed only on the first real dispose.
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        /// <summary>
        /// A view over one element of the manager's document. Every edit sets the manager's change
        /// flag so Dispose saves it.
        /// </summary>
        [CLSCompliant(false)]
        public sealed class ConfigurationFileSection
        {
            /// <summary>
            /// Configuration manager to be handled.
            /// </summary>
            private readonly ConfigurationFileManager _manager;
            /// <summary>
            /// XMLNode to handle
            /// </summary>
            private readonly XmlNode _sectionNode;

            /// <summary>
            /// Not supported
            /// </summary>
            private ConfigurationFileSection()
            { }

            /// <summary>
            /// Initializes a new instance of the <see cref="ConfigurationFileSection"/> class.
            /// </summary>
            /// <param name="sectionNode">The section node.</param>
            /// <param name="manager">The ConfigurationFileManager.</param>
            internal ConfigurationFileSection(XmlNode sectionNode, ConfigurationFileManager manager)
            {
                _sectionNode = sectionNode;
                _manager = manager;
            }

            /// <summary>
            /// Removes the value with the specified name.
            /// </summary>
            public void RemoveValue(string name)
            {
                // Only the first child matching the XPath name is removed.
                XmlNode tempNode = _sectionNode.SelectSingleNode(name);
                if (tempNode != null)
                {
                    _sectionNode.RemoveChild(tempNode);
                    _manager.HasBeenChanged = true;
                }
            }

            #region ReturnValues

            private string GetValue(string name, string defaultValue)
            {
                XmlNode tempNode = _sectionNode.SelectSingleNode(name);
                if (tempNode == null)
                    return defaultValue;
                // The text is trimmed. An element that exists but is empty yields "", not
                // defaultValue.
                return tempNode.InnerText.Trim();
            }

            private string[] GetValues(string name, string defaultValue)
            {
                // With no match the result is null, not an empty array.
                string[] tempValues = null;
                XmlNodeList tempNodeList = _sectionNode.SelectNodes(name);
                if (tempNodeList.Count != 0)
                {
                    tempValues = new string[tempNodeList.Count];
                    for (int count = 0; count != tempValues.Length; count++)
                    {
                        // defaultValue only stands in for a null list entry.
                        tempValues[count] = tempNodeList[count] != null ? tempNodeList[count].InnerText.Trim() : defaultValue;
                    }
                }
                return tempValues;
            }

            /// <summary>
            /// Sets the xml string.
            /// </summary>
            ///  <param name="xml">The xml to add to the section.</param>
            public void SetXml(string xml)
            {
               // Replaces all children of the section. If xml does not parse, the setter throws
               // before the change flag is set.
               _sectionNode.InnerXml = xml;
               _manager.HasBeenChanged = true;
            }

            /// <summary>
            /// Sets the value with the specified name.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public void SetValue(string name, string value)
            {
                // When several children match, only the first is updated. name is used both as an
                // XPath query and as the new element's name.
                XmlNode tempNode = _sectionNode.SelectSingleNode(name);
                if (tempNode == null)
                {
                    tempNode = _sectionNode.OwnerDocument.CreateNode(XmlNodeType.Element, name, _sectionNode.OwnerDocument.NamespaceURI);
                    _sectionNode.AppendChild(tempNode);
                }

                // Assigning InnerText replaces any child elements of the value node.
                tempNode.InnerText = value;
                _manager.HasBeenChanged = true;
            }

            /// <summary>
            /// Gets a string from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public string GetString(string name, string defaultValue)
            {
                return GetValue(name, defaultValue);
            }

            /// <summary>
            /// Gets a string from the configuration file; null when the setting is missing.
            /// </summary>
            public string GetString(string name)
            {
                return GetValue(name, null);
            }

            /// <summary>
            /// Gets a bool that the configuration file must hold.
            /// </summary>
            /// <exception cref="System.Collections.Generic.KeyNotFoundException">The setting is missing.</exception>
            public bool GetBoolean(string name)
            {
                return Convert.ToBoolean(GetRequiredValue(name));
            }

            /// <summary>
            /// Gets an int that the configuration file must hold.
            /// </summary>
            /// <exception cref="System.Collections.Generic.KeyNotFoundException">The setting is missing.</exception>
            public int GetInt32(string name)
            {
                return Convert.ToInt32(GetRequiredValue(name));
            }

            private string GetRequiredValue(string name)
            {
                string value = GetValue(name, null);
                if (value == null)
                    throw new System.Collections.Generic.KeyNotFoundException("The configuration setting '" + name + "' is missing.");
                return value;
            }

            /// <summary>
            /// Gets a string from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public string[] GetStrings(string name, string defaultValue)
            {
                return GetValues(name, defaultValue);
            }

            /// <summary>
            /// Gets a bool from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public bool GetBoolean(string name, bool defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                    return defaultValue;
                // Convert.ToBoolean accepts "True"/"False" in any case, matching what
                // SetValue(bool) writes. An empty element throws FormatException instead of
                // returning the default.
                return Convert.ToBoolean(value);
            }

            /// <summary>
            /// Sets the bool.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">if set to <c>true</c> [value].</param>
            public void SetValue(string name, bool value)
            {
                SetValue(name, Convert.ToString(value));
            }

            /// <summary>
            /// Gets a uint from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public uint GetUInt32(string name, uint defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                    return defaultValue;
                // Non-numeric text throws FormatException, and a value outside 0 to 4294967295
                // throws OverflowException; the default applies only when the element is absent.
                return Convert.ToUInt32(value);
            }

            /// <summary>
            /// Sets the uint.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            [CLSCompliant(false)]
            public void SetValue(string name, uint value)
            {
                SetValue(name, Convert.ToString(value));
            }

            /// <summary>
            /// Gets a byte from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public byte GetByte(string name, byte defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                    return defaultValue;
                return Convert.ToByte(value);
            }

            /// <summary>
            /// Sets the byte.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public void SetValue(string name, byte value)
            {
                SetValue(name, Convert.ToString(value));
            }
            
            /// <summary>
            /// Gets a int from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public int GetInt32(string name, int defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                    return defaultValue;
                return Convert.ToInt32(value);
            }

            /// <summary>
            /// Sets the int.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public void SetValue(string name, int value)
            {
                SetValue(name, Convert.ToString(value));
            }
            
            /// <summary>
            /// Gets a long from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public long GetInt64(string name, long defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                    return defaultValue;
                return Convert.ToInt64(value);
            }

            /// <summary>
            /// Sets the long.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public void SetValue(string name, long value)
            {
                SetValue(name, Convert.ToString(value));
            }

            /// <summary>
            /// Gets a short from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public ushort GetUInt16(string name, ushort defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                    return defaultValue;
                return Convert.ToUInt16(value);
            }

            /// <summary>
            /// Sets the short.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public void SetValue(string name, ushort value)
            {
                SetValue(name, Convert.ToString(value));
            }
            
            /// <summary>
            /// Gets a guid from the configuration file.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="defaultValue">The default value.</param>
            /// <returns></returns>
            public Guid GetGUID(string name, Guid defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                    return defaultValue;
                // Any format the Guid constructor accepts is read. SetValue writes "D", for
                // example 8-4-4-4-12 hex digits with hyphens.
                return new Guid(value);
            }

            /// <summary>
            /// Sets the guid.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            public void SetValue(string name, Guid value)
            {
                SetValue(name, value.ToString("D"));
            }

            /// <summary>
            /// Creates the new section.
            /// </summary>
            /// <param name="sectionName">Name of the section.</param>
            /// <returns></returns>
            public ConfigurationFileSection CreateNewSection(string sectionName)
            {
                // Always appends, so a name that already exists gets a sibling with the same name;
                // GetSection then returns both.
                _manager.HasBeenChanged = true;
                XmlNode newNode = _sectionNode.OwnerDocument.CreateNode(XmlNodeType.Element, sectionName, _sectionNode.OwnerDocument.NamespaceURI);
                _sectionNode.AppendChild(newNode);
                return new ConfigurationFileSection(newNode, _manager);
            }

            /// <summary>
            /// Checks if a section exists
            /// </summary>
            public bool SectionExists(string sectionName)
            {
                XmlNodeList sectionNodes = _sectionNode.SelectNodes(sectionName);
                return sectionNodes.Count != 0;
            }

            /// <summary>
            /// Gets all the sections with the specified name.
            /// </summary>
            public List<ConfigurationFileSection> GetSection(string sectionName)
            {
                XmlNodeList sectionNodes = _sectionNode.SelectNodes(sectionName);
                // Create new one if not existing

                if (sectionNodes.Count == 0)
                {
                    // A missing child section is created, so the list always has at least one
                    // entry.
                    return new List<ConfigurationFileSection>(1) { CreateNewSection(sectionName) };
                }

                List<ConfigurationFileSection> sections = new List<ConfigurationFileSection>();
                foreach (XmlNode node in sectionNodes)
                {
                    sections.Add(new ConfigurationFileSection(node, _manager));
                }
                return sections;
            }

            /// <summary>
            /// Deletes the sections with the specified name.
            /// </summary>
            /// <param name="sectionName">Name of the section.</param>
            public void DeleteSections(string sectionName)
            {
                // Every matching child is removed, not only the first.
                XmlNodeList sectionNodes = _sectionNode.SelectNodes(sectionName);
                if (sectionNodes.Count != 0)
                {
                    foreach (XmlNode node in sectionNodes)
                    {
                        _sectionNode.RemoveChild(node);
                    }

                    _manager.HasBeenChanged = true;
                }
            }

            /// <summary>
            /// Deletes the value with the specified name.
            /// </summary>
            /// <param name="name"></param>
            public void DeleteValue(string name)
            {
                XmlNode tempNode = _sectionNode.SelectSingleNode(name);
                if (tempNode != null)
                {
                    _sectionNode.RemoveChild(tempNode);
                    _manager.HasBeenChanged = true;
                }
            }

            public List<string> GetNames()
            {
                // ChildNodes includes non-element nodes too, which appear as names like "#text" or
                // "#comment". A repeated element name appears once per element.
                XmlNodeList children = _sectionNode.ChildNodes;
                List<string> names = new List<string>(children.Count);

                foreach (XmlNode child in children)
                {
                    names.Add(child.Name);
                }

                return names;
            }

            #endregion
        }
    }
}
