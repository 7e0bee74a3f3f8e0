/*
 * Builds the list of video guides from a settings XmlDocument delivered through the synchronize
 * callback, and exposes it through a reader-locked property. Each callback builds a fresh list.
 * The subclass adds its custom entries first. Guides from an operating-system-specific path are
 * appended next, but only when the provider returns a path. Guides from the fixed enterprise path
 * come last. The new list is then swapped in under the writer lock, and an exception before that
 * swap is swallowed, so the previous list stays in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;

namespace PellaLor.Enterprise.Data.Help
{
    public abstract class EnterpriseVideoGuideInfoManager : ISingleton, IDisposable, IPluginGlobalMasterServiceSettingsParticipant
    {
        /// <summary>
        /// Called first on the fresh list, so custom entries come before the partner-specific
        /// guides read afterwards.
        /// </summary>
        protected abstract void ReadCustomEntries(XmlDocument doc, EnterpriseVideoGuideList rootList);
        /// <summary>
        /// The callback replaces this reference with a new list and does not modify the old one, so
        /// a list already returned by List is not changed by a later synchronize.
        /// </summary>
        private EnterpriseVideoGuideList _videoGuideList = new EnterpriseVideoGuideList(0);

        private IReaderWriterLock SyncObject = new SpinReaderWriterLock();

        protected EnterpriseVideoGuideInfoManager()
        {
            // The instance is registered with SingletonDisposer.Current as soon as it is
            // constructed.
            SingletonDisposer.Current.Register(this);
        }

        /// <summary>
        /// The reader lock guards only the read of the reference; callers then use the returned
        /// list without holding any lock.
        /// </summary>
        public EnterpriseVideoGuideList List
        {
            get
            {
                try
                {
                    SyncObject.AcquireReaderLock();
                    return _videoGuideList;
                }
                finally
                {
                    SyncObject.ReleaseReaderLock();
                }
            }
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.LazyDestroy; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Both fields are set to null after cleanup, so a second Dispose call finds nothing
            // left to clear or dispose.
            if (disposing)
            {
                if (_videoGuideList != null)
                {
                    _videoGuideList.Clear();
                    _videoGuideList = null;
                }
                if (SyncObject != null)
                {
                    SyncObject.Dispose();
                    SyncObject = null;
                }
            }
        }

        public void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
        {
            try
            {
                EnterpriseVideoGuideList newList = new EnterpriseVideoGuideList();

                ReadCustomEntries(doc, newList);

                // When this returns null, the operating-system-specific PartnerInfo section is
                // skipped entirely.
                string osPath = EnterpriseGlobalMasterServiceSettingsOperatingPathProvider.GetOperatingSystemXmlPath();
                if (osPath != null)
                    AddRange(newList, ReadVideoGuideList(osPath + "/PartnerSpecific/PartnerInfo", doc));

                AddRange(newList, ReadVideoGuideList("/GlobalMasterServiceSettings/Enterprise/PartnerSpecific/PartnerInfo", doc));

                try
                {
                    // The writer lock is held only for the reference swap, because all XML parsing
                    // happens before it is taken.
                    SyncObject.AcquireWriterLock();
                    _videoGuideList = newList;
                }
                finally
                {
                    SyncObject.ReleaseWriterLock();
                }
            }
            catch
            {
            }
        }

        protected static void AddRange(EnterpriseVideoGuideList rootList, EnterpriseVideoGuideList childrenList)
        {
            // A null childrenList means no PartnerInfo matched the partner, and it adds nothing.
            if (childrenList != null)
                rootList.AddRange(childrenList);
        }

        /// <summary>
        /// Returns the guides of the first PartnerInfo whose PartnerID text equals the configured
        /// PartnerID in invariant culture, or is empty. For example, with PartnerID 42, entries "7"
        /// are skipped and the first "42" or "" wins; later matches are ignored. A PartnerInfo
        /// without a PartnerID element is skipped, and null is returned when nothing matches.
        /// </summary>
        protected EnterpriseVideoGuideList ReadVideoGuideList(string rootPath, XmlDocument doc)
        {
            XmlNodeList partners = doc.SelectNodes(rootPath);
            if (partners != null)
            {
                string pid = WhitelabelConfiguration.PartnerID.ToString( CultureInfo.InvariantCulture );
                foreach (XmlNode partner in partners)
                {
                    XmlNode node = partner.SelectSingleNode("PartnerID");
                    if (node != null)
                        if (node.InnerText == pid || string.IsNullOrEmpty(node.InnerText))
                            return ReadVideoGuideList(partner.SelectNodes("VideoGuides/VideoGuide"));
                }
            }
            return null;
        }

        /// <summary>
        /// A null nodeList yields an empty list. Nodes for which
        /// VideoGuideInfo.CreateFromGlobalMasterServiceSettings returns null are dropped.
        /// </summary>
        private EnterpriseVideoGuideList ReadVideoGuideList(XmlNodeList nodeList)
        {
            EnterpriseVideoGuideList result = new EnterpriseVideoGuideList();
            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    VideoGuideInfo x = VideoGuideInfo.CreateFromGlobalMasterServiceSettings(node);
                    if (x != null) result.Add(x);
                }
            }
            return result;
        }
    }
}
