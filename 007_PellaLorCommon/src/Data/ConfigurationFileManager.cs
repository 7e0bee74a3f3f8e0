/*
 * Reads settings from an XML string whose top element is Root. Each child of Root is a section,
 * and each child of a section is a named value. A named Mutex derived from the file name is
 * acquired in the constructor and disposed in Dispose, so it spans the object's lifetime.
 * GetSection hands out ConfigurationFileSection wrappers over the live XML nodes, and their typed
 * getters read and trim element text. Asking for a missing section adds an empty one and marks the
 * document changed; Dispose writes the document back only if it changed and the instance is
 * writable.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using PellaLor.Common.IO;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Data
{
    public sealed class ConfigurationFileManager : IDisposable
    {
        /// <summary>
        /// Gives the mutex its name and, in Dispose, is the save target next to its ".backup" copy.
        /// </summary>
        private readonly string         _filename;
        private Mutex                   _mutex;
        private bool                    _hasBeenChanged;
        private XmlDocument             _document;
        private readonly bool           _readonly;

        public ConfigurationFileManager(string filename, string xmlData)
        {
            _readonly = true;
            _filename = filename;
            // Spaces, backslashes, dots and colons become underscores, e.g. "C:\cfg\app conf.xml"
            // gives "C__cfg_app_conf_xml".
            _mutex = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
            _mutex.AcquireMutex();

            LoadXMLDocument(xmlData);
        }

        /// <summary>
        /// Runs the same Dispose path if Dispose was never called; GC.SuppressFinalize there
        /// prevents it from running after a Dispose.
        /// </summary>
        ~ConfigurationFileManager()
        {
            Dispose(false);
        }

        private void LoadXMLDocument(string xmlData)
        {
            _document = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities. A parse
            // failure is swallowed and leaves an empty document. SectionExist then returns false,
            // and GetSection fails on the missing Root node.
            _document.XmlResolver = null;
            try
            {
                _document.LoadXml(xmlData);
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Set-only; Dispose reads the field directly.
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
            XmlNode xmlRootNode = _document.SelectSingleNode("/Root");
            if (xmlRootNode != null)
            {
                // sectionName is an XPath evaluated relative to Root, so a plain name matches the
                // child elements with that tag.
                XmlNodeList xmlNodeList = xmlRootNode.SelectNodes(sectionName);
                return (xmlNodeList.Count != 0);
            }
            return false;
        }

        public List<ConfigurationFileSection> GetSection(string sectionName)
        {
            try
            {
                XmlNode xmlRootNode = _document.SelectSingleNode("/Root");
                XmlNodeList xmlNodeList = xmlRootNode.SelectNodes(sectionName);
                if (xmlNodeList.Count == 0)
                {
                    HasBeenChanged = true;
                    // The new element takes the document's namespace URI. The recursive call then
                    // finds it and returns a list holding one empty section.
                    xmlRootNode.AppendChild(_document.CreateNode(XmlNodeType.Element, sectionName, _document.NamespaceURI));
                    return GetSection(sectionName);
                }

                var configFileSectionList = new List<ConfigurationFileSection>();
                foreach (XmlNode xmlSectionNode in xmlNodeList)
                {
                    configFileSectionList.Add(new ConfigurationFileSection(xmlSectionNode, this));
                }
                return configFileSectionList;
            }
            catch (Exception exception)
            {
                // Any failure, including the NullReferenceException from a missing Root, is
                // rethrown as a new Exception with the original as the inner exception.
                throw new Exception("ConfigurationFileManager :: GetSection :: Failed", exception);
            }
        }

        #region ConfigurationFileSection

        /// <summary>
        /// Holds a live node, so values reflect the document at the time of each call.
        /// </summary>
        public sealed class ConfigurationFileSection
        {
            private readonly ConfigurationFileManager   _manager;
            private readonly XmlNode                    _sectionNode;

            internal ConfigurationFileSection(XmlNode sectionNode, ConfigurationFileManager manager)
            {
                _sectionNode = sectionNode;
                _manager = manager;
            }

            private string GetValue(string name, string defaultValue)
            {
                // Uses the first child that matches name. An element that is present but empty
                // gives "", not the default.
                XmlNode valueNode = _sectionNode.SelectSingleNode(name);
                if (valueNode == null)
                {
                    return defaultValue;
                }
                return valueNode.InnerText.Trim();
            }

            public string GetString(string name, string defaultValue)
            {
                return GetValue(name, defaultValue);
            }

            public bool GetBoolean(string name, bool defaultValue)
            {
                string sValue = GetValue(name, null);
                if (sValue == null)
                {
                    return defaultValue;
                }
                // Accepts only "True" or "False" in any case, with surrounding spaces; text such
                // as "1" or "yes" throws FormatException instead of returning the default.
                return Convert.ToBoolean(sValue);
            }

            public int GetInt32(string name, int defaultValue)
            {
                string sValue = GetValue(name, null);
                if (sValue == null)
                {
                    return defaultValue;
                }
                // An empty element's "" throws FormatException, and digits beyond the int range
                // throw OverflowException.
                return Convert.ToInt32(sValue);
            }
        }

        #endregion


        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Changes are written back only for writable instances: the old file is copied to ".backup"
        /// and deleted, then the document is saved, and the copy is restored if the save fails. The
        /// mutex is released after that, so the write happens while it is still held.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_mutex != null)
            {
                if (_hasBeenChanged && !_readonly)
                {
                    // hasBackup is false when the file does not exist or the copy fails, and the
                    // restore below is then skipped.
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
