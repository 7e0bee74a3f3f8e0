/*
 * Holds the single user directory the server uses, built lazily from the configured directory
 * type, and keeps that type in step across servers. Current creates a database or Active Directory
 * implementation under the write lock. SetUserDirectoryType swaps the directory and sends the new
 * type out under a published event tag. OnSetUserDirectoryTypeFired applies a type received from
 * elsewhere as a client change, so it is not sent on again. Dispose releases whichever directory
 * is held.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;

namespace PellaLor.SMTP.UserDirectory
{
	internal sealed class UserDirectoryProvider : IObjectProvider<IUserDirectory>, IDistributedObject, IDisposable, ISingleton
	{
		private const string EVENTTAG_SETUSERDIRECTORYTYPE = "USRDIRSETUSERDIRECTORYTYPE";

		private IUserDirectory _currentUserDirectory;
		private readonly IReaderWriterLock SyncObject;

		internal UserDirectoryProvider()
		{
			SyncObject = new MonitorReaderWriterLock();
			// Publishes the tag that SetUserDirectoryType uses when it distributes a type change, and
			// applies the changes that the other servers distribute under it.
			DistributedEventPool.Current.Publish(new object[] { EVENTTAG_SETUSERDIRECTORYTYPE });
			DistributedEventPool.Current.Subscribe(EVENTTAG_SETUSERDIRECTORYTYPE, OnSetUserDirectoryTypeFired);
		}
		
		~UserDirectoryProvider()
		{
			Dispose(false);
		}

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.iDisposeWithContainer; }
        }

        public IUserDirectory Current
        {
            get
            {
                // Double-checked creation: the unlocked test skips the lock once the directory
                // exists, and the second test inside the lock stops two threads from both creating
                // one.
                if (_currentUserDirectory == null)
                {
                    using (ReaderWriterLockManager sync = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
                    {
                        if (_currentUserDirectory == null)
                        {
                            // A type other than the two handled leaves the field null, and Current
                            // then returns null.
                            switch (SMTPConfiguration.UserDirectoryType)
                            {
                                case UserDirectoryTypeEnum.DatabaseDirectory:
                                    _currentUserDirectory = new SMTPDatabaseUserDirectory();
                                    break;
                                case UserDirectoryTypeEnum.ActiveDirectory:
                                    _currentUserDirectory = new SMTPActiveDirectoryUserDirectory();
                                    break;
                            }
                        }
                    }
                }
                return _currentUserDirectory;
            }
        }

		public void SetUserDirectoryType(UserDirectoryTypeEnum type)
        {
            SetUserDirectoryType(type, SetSettingsTypeEnum.ePersistent);
        }

        private void SetUserDirectoryType(UserDirectoryTypeEnum type, SetSettingsTypeEnum distributeType)
        {
            using (ReaderWriterLockManager sync = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
            {
                // Persistent and client requests change the local directory, while persistent and
                // server requests send the type out, so a persistent call does both.
                if ((distributeType == SetSettingsTypeEnum.eClient) || (distributeType == SetSettingsTypeEnum.ePersistent))
                {
                    if (SMTPConfiguration.UserDirectoryType != type)
                    {
                        // The old directory is notified before the configured type changes and is
                        // then disposed. Reading Current after the field is cleared builds the
                        // directory for the new type while this thread already holds the write
                        // lock.
                        Current.OnUserDirectoryTypeChanged();
                        SMTPConfiguration.UserDirectoryType = type;
                        _currentUserDirectory.Dispose();
                        _currentUserDirectory = null;
                        _currentUserDirectory = Current;
                    }
                }
                if ((distributeType == SetSettingsTypeEnum.ePersistent) || (distributeType == SetSettingsTypeEnum.eServer))
                {
                    DistributedEventPool.Current.DistributeCommand(EVENTTAG_SETUSERDIRECTORYTYPE, type, CommandTypeEnum.adServerAndClients);
                }
            }
        }

        private void OnSetUserDirectoryTypeFired(object sender, EventArgs e)
        {
            using (ReaderWriterLockManager sync = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriteLock))
            {
                ObjectEventArgs args = e as ObjectEventArgs;
                if (args != null)
                {
                    // Applied as a client change so this server does not distribute it again. The
                    // write lock is then taken a second time by the same thread inside
                    // SetUserDirectoryType.
                    SetUserDirectoryType((UserDirectoryTypeEnum)args.Result, SetSettingsTypeEnum.eClient);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing and finalizing do the same thing here: release the current directory and clear
        /// the field.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_currentUserDirectory != null)
            {
                _currentUserDirectory.Dispose();
                _currentUserDirectory = null;
            }
        }
	}
}
