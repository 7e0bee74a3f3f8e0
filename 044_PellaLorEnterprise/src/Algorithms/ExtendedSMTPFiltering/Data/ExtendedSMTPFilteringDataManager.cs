/*
 * Generic singleton base that passes every extended SMTP filtering data operation to a
 * database-backed provider: greylisting checks, honeypot candidate logging, revoked emails, known
 * and deprecated addresses, and routing statistics. The concrete manager passes itself as
 * TDataManager, and Current creates it once through double-checked locking; the constructor then
 * registers it with the singleton disposer and the object container and loads the provider. All
 * forwarding methods and Dispose lock the same static SyncObject, so provider calls run one at a
 * time, and each falls back to false, null or nothing when no provider is loaded. Static helpers
 * cover mail signatures, host-type support and compression of stored emails.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Platform;

using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data
{
    public abstract class ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider> :
        IExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>,
        ISingleton
        where TUserType : PellaLor.Enterprise.UserDirectory.IEnterpriseUser
        where TEventSinkExtendedSMTPFilteringReportEmailData : class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new()
        where TDataManager : ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>, new()
        where TDataProvider : class, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>
    {
        /// <summary>
        /// Volatile so that a thread reading it outside the lock in Current sees a fully published
        /// instance; as a static of a generic class there is one per closed set of type arguments.
        /// </summary>
        private static volatile TDataManager _instance = default(TDataManager);

        /// <summary>
        /// Shared by Current, every forwarding method and Dispose, so instance creation, provider
        /// calls and disposal never overlap.
        /// </summary>
        protected static readonly object SyncObject = new object();

        /// <summary>
        /// May be null (every member checks it under SyncObject before use), and is reset to null
        /// by Dispose.
        /// </summary>
        protected TDataProvider _dataProvider = default(TDataProvider);

        internal const string DATABASE_LOGICAL_NAME = "Honeypot";

        /// <summary>
        /// When reached from Current this runs while SyncObject is held, so registration and
        /// provider creation complete before the instance is published to other threads.
        /// </summary>
        protected ExtendedSMTPFilteringDataManager() : base()
        {
            SingletonDisposer.Current.Register(this);
            // Makes this instance available through the container under its interface type,
            // besides the static Current.
            ObjectContainer.RegisterSingleton<IExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>>(this);
            _dataProvider = CreateHoneypotDataProvider();
        }

        public static TDataManager Current
        {
            get
            {
                // The first check skips locking once the instance exists; the second, inside the
                // lock, stops two threads that both saw null from creating two managers.
                if (_instance == null)
                {
                    lock (SyncObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new TDataManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private static TDataProvider CreateHoneypotDataProvider()
        {
            return DataProviderInfo.GetDatabaseProvider<TDataProvider>(Configuration.AssemblyPath, false);
        }

        /// <summary>
        /// Returns the hex form of the signature computed with the default algorithm. When no
        /// signature is produced, the literal "NOSIGNATURE" is returned, so callers always get a
        /// non-null string and every unsignable email shares that value.
        /// </summary>
        internal static string CreateSignature(byte[] eml)
        {
            byte[] signature = MailStrategy.CreateMailSignature(eml, MailStrategy.DEFAULT_MAIL_SIGNATURE_ALGORITHM);
            if (signature != null)
            {
                return Conversion.ConvertToHexString(signature);
            }
            return "NOSIGNATURE";
        }

        internal static bool IsSupportedBySolution
        {
            get
            {
                // A failure to resolve the host type, including an exception, counts as
                // unsupported.
                try
                {
                    switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>(true).ProductHostType)
                    {
                        // The eight host types listed here return true; every other value falls
                        // through to false.
                        case ProductHostTypeEnum.ExchangeStandAlone:
                        case ProductHostTypeEnum.ExchangeEdgeTransportRoleGateway:
                        case ProductHostTypeEnum.PostFixAlone:
                        case ProductHostTypeEnum.McAfeeGateway:
                        case ProductHostTypeEnum.WrapperGateway:
                        case ProductHostTypeEnum.IMSvaGateway:
                        case ProductHostTypeEnum.XdgGateway:
                        case ProductHostTypeEnum.GenericSmtpGateway:
                            return true;
                    }
                }
                catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// compressionType is in/out: on entry it selects the algorithm, and on return it names the
        /// form of the returned bytes. If CompressBuffer fails, it is reset to NoCompression and
        /// the original buffer is returned, so callers must store the updated value with the data
        /// for DecompressEmail to read it back. Example: type X requested, compression fails,
        /// result is the original bytes with NoCompression.
        /// </summary>
        internal static byte[] CompressEmail(byte[] originalEmail, ref CompressionTypeEnum compressionType)
        {
            if (compressionType != CompressionTypeEnum.NoCompression)
            {
                ICompressor compressor = CompressorFactory.GetCompressor(compressionType);

                byte[] compressedEmail;
                if (compressor.CompressBuffer(originalEmail, out compressedEmail))
                {
                    return compressedEmail;
                }
                else
                {
                    compressionType = CompressionTypeEnum.NoCompression;
                }
            }
            return originalEmail;
        }

        /// <summary>
        /// Mirror of CompressEmail: with NoCompression the buffer comes back as is, and if
        /// DecompressBuffer fails the input bytes are returned unchanged instead of raising an
        /// error.
        /// </summary>
        internal static byte[] DecompressEmail(byte[] compressedEmail, CompressionTypeEnum compressionType)
        {
            if (compressionType != CompressionTypeEnum.NoCompression)
            {
                ICompressor compressor = CompressorFactory.GetCompressor(compressionType);

                byte[] originalEmail;
                if (compressor.DecompressBuffer(compressedEmail, out originalEmail))
                {
                    return originalEmail;
                }
            }
            return compressedEmail;
        }

        #region IExtendedSMTPFilteringDataProvider<TUserType,TMailDataType,TEventSinkExtendedSMTPFilteringReportEmailData> Members

        /// <summary>
        /// Without a loaded provider, no sender is greylisted.
        /// </summary>
        public bool ShouldGreylist(string originalRecipientEmailAddress, MailFilterSenderData senderData, int greylistingAcceptSenderMinutes)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    return _dataProvider.ShouldGreylist(originalRecipientEmailAddress, senderData, greylistingAcceptSenderMinutes);
                }
                return false;
            }
        }

        public void LogHoneypotCandidateEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData, DateTime dtTimeoutUTC)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    _dataProvider.LogHoneypotCandidateEmail(reportEmailData, dtTimeoutUTC);
                }
            }
        }

        /// <summary>
        /// Returns null when no provider is loaded, so callers must handle null.
        /// </summary>
        public TEventSinkExtendedSMTPFilteringReportEmailData GetReportCandidates(DateTime dtTimeoutUTC)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    return _dataProvider.GetReportCandidates(dtTimeoutUTC);
                }
                return null;
            }
        }

        public void RevokeEmail(byte[] eml)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    _dataProvider.RevokeEmail(eml);
                }
            }
        }

        public void UpdateKnownEmailAddresses(List<Pair<Guid, string>> knownEmailAddresses)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    _dataProvider.UpdateKnownEmailAddresses(knownEmailAddresses);
                }
            }
        }

        public void DeprecateUserEmailAddresses(Guid[] uniqueUserIDs)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    _dataProvider.DeprecateUserEmailAddresses(uniqueUserIDs);
                }
            }
        }

        public bool IsDeprecatedEmailAddress(string emailAddress)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    return _dataProvider.IsDeprecatedEmailAddress(emailAddress);
                }
                return false;
            }
        }

        public void LogRoutedEmail(string originalRecipientAddress, string routedRecipientAddress, ExtendedSMTPFilteringStateEnum routeType)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    _dataProvider.LogRoutedEmail(originalRecipientAddress, routedRecipientAddress, routeType);
                }
            }
        }

        /// <summary>
        /// Null without a provider; the overload below passes a routed recipient address to narrow
        /// the statistics.
        /// </summary>
        public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    return _dataProvider.GetRoutedEmailStatistics(startTime, endTime);
                }
                return null;
            }
        }

        public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, string routedRecipientAddress)
        {
            lock (SyncObject)
            {
                if (_dataProvider != null)
                {
                    return _dataProvider.GetRoutedEmailStatistics(startTime, endTime, routedRecipientAddress);
                }
                return null;
            }
        }

        #endregion

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.NormalDispose; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes and clears the provider under the lock, but _instance is not reset: Current
        /// keeps returning this manager, whose methods then take the no-provider paths. With
        /// disposing false, nothing is released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (SyncObject)
                {
                    if (_dataProvider != null)
                    {
                        _dataProvider.Dispose();
                        _dataProvider = default(TDataProvider);
                    }
                }
            }
        }

        #endregion
    }
}
