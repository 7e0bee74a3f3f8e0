/*
 * Supplies the engine's core-login account ID and secret password to mail objects, fetching them
 * through a delegate and caching them under one lock. LoginSuccessfull refreshes the cache and
 * resets it to ID 0 and a null password on failure or exception. InitializeEngineMail reuses a
 * cached non-zero ID, or fetches again, and then copies the pair onto the mail outside the lock.
 * InitializeUserMail ignores its user ID and does the same as InitializeEngineMail.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using static PellaLor.Common.License.LicenseManagement;

namespace PellaLor.Common.Core
{
    [ComVisible(false)]
    internal sealed class CommunityLoginIDProvider : ISingleton
    {
        /// <summary>
        /// Account ID 0 marks the cache as empty; InitializeEngineMail fetches again whenever it
        /// sees it.
        /// </summary>
        private const ulong INVALID_CORELOGIN_ACCOUNTID = 0;
        private const string INVALID_CORELOGIN_PASSWORD = null;
        
        private readonly EnsureCoreLoginDelegate _coreLoginDelegate;
        private readonly CoreLoginTypeEnum _engineLoginType;
        private CoreLoginTypeEnum _userLoginType;
        
        private ulong _engineCoreLoginAccountID;
        private string _engineCoreLoginSecretPassword;
        
        /// <summary>
        /// Guards the cached ID and password so that a reader never pairs the ID from one fetch
        /// with the password from another.
        /// </summary>
        private readonly object SyncObject = new object();
        
        private CommunityLoginIDProvider() 
        {
        }
        
        public CommunityLoginIDProvider(EnsureCoreLoginDelegate coreLoginDelegate, CoreLoginTypeEnum engineLoginType, 
            CoreLoginTypeEnum userLoginType)
        {
            _coreLoginDelegate = coreLoginDelegate;
            _engineLoginType = engineLoginType;
            _userLoginType = userLoginType;
        }

        #region Implementation of ISingleton

        public void LoginSuccessfull()
        {
            lock(SyncObject)
            {
                try
                {
                    // we don't want to get a new one (so we pass in Guid.Empty as the uniqueUserID), but to get an existing one. 
                    // Since we are not concerned about the outcome in case of an exception, just set to 0.
                    if(!_coreLoginDelegate(Guid.Empty, _engineLoginType, out _engineCoreLoginAccountID, out _engineCoreLoginSecretPassword))
                    {
                        // the outcome wasn't successful
                        _engineCoreLoginAccountID = INVALID_CORELOGIN_ACCOUNTID;
                        _engineCoreLoginSecretPassword = INVALID_CORELOGIN_PASSWORD;
                    }
                }
                catch(Exception)
                {
                    // A delegate exception is swallowed and leaves the cache empty, so the next
                    // InitializeEngineMail tries to fetch again.
                    _engineCoreLoginAccountID = INVALID_CORELOGIN_ACCOUNTID;
                    _engineCoreLoginSecretPassword = INVALID_CORELOGIN_PASSWORD;
                }
            }
        }

        public void InitializeEngineMail(ICoreMail mail)
        {
            bool result = true;
            ulong localEngineCoreLoginAccountID;
            string localEngineCoreLoginSecretPassword;
            
            lock (SyncObject)
            {
                // The pair is copied into locals under the lock, so the mail is filled outside it
                // with values from the same fetch.
                localEngineCoreLoginAccountID = _engineCoreLoginAccountID;
                localEngineCoreLoginSecretPassword = _engineCoreLoginSecretPassword;

                if (localEngineCoreLoginAccountID == INVALID_CORELOGIN_ACCOUNTID)
                {
                    // The fetch runs while the lock is held, so concurrent callers wait instead of
                    // fetching twice. Unlike in LoginSuccessfull, an exception here is not caught
                    // and reaches the caller. If the fetch returns false, the mail is left
                    // untouched, and whatever the out parameters received stays cached.
                    result = _coreLoginDelegate(Guid.Empty, _engineLoginType, out _engineCoreLoginAccountID, out _engineCoreLoginSecretPassword);
                    localEngineCoreLoginAccountID = _engineCoreLoginAccountID;
                    localEngineCoreLoginSecretPassword = _engineCoreLoginSecretPassword;
                }
            }
            
            if (result)
            {
                mail.ScanningEngineAccountID = localEngineCoreLoginAccountID;
                mail.ScanningEngineSecretPassword = localEngineCoreLoginSecretPassword;
            }
        }

        /// <summary>
        /// The unique user ID is not used; user mail gets the engine's credentials.
        /// </summary>
        public void InitializeUserMail(Guid uniqueUserID, ICoreMail mail)
        {
            InitializeEngineMail(mail);
        }

        #endregion

        #region Implementation of IDisposable

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get 
            {
                // Tells the singleton owner not to dispose this instance; Dispose itself does
                // nothing.
                return SingletonDisposeStrategyEnum.DonNotDisposeInstance;
            }
        }
        
        public void Dispose()
        {
        }

        #endregion
    }
}
