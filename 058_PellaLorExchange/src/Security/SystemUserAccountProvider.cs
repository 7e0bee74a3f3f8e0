using System;
using System.Security;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Exchange.Security;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Exchange.Security
{
    /// <summary>
    /// A SystemUserAccountProvider object.
    /// 
    /// @version v1.0
    /// @since 20/06/2007
    /// @since 20/06/2007 - Created
    /// </summary>
    internal sealed class SystemUserAccountProvider : IObjectProvider<SystemUserAccount>, ISingleton, IDisposable
    {
        #region Fields (Private) (1)

        private SystemUserAccount _userAccount;

        #endregion

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemUserAccountProvider"/> class.
        /// </summary>
        internal SystemUserAccountProvider()
        { }

        #endregion

        #region Properties (2)

        /// <summary>
        /// Gets or sets the current instance value.
        /// </summary>
        /// <value>returns an <see cref="T:PellaLor.Exchange.Security.SystemUserAccount"></see> object.</value>
        public SystemUserAccount Current
        {
            get
            {
                // Loaded on first read. If loading fails, null is returned and the failure is
                // logged, and the next read tries again.
                if (_userAccount == null)
                {
                    SystemUserAccount systemUserAccount = new SystemUserAccount();

                    if (systemUserAccount.LoadFromStore())
                    {
                        _userAccount = systemUserAccount;
                    }
                    else
                    {
                        // The failure is written to both the activity log and the exception log,
                        // each only when that log is enabled.
                        if (ActivityLog.Enabled)
                        {
                            ActivityLog.LogActivityEvent(
                                ActivityTypeEnum.Unspecified,
                                ActivityStatusEnum.Invalid,
                                "SystemUserAccountProvider :: Failed to acquire system account details"
                                );
                        }
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(
                                "SystemUserAccountProvider :: Failed to acquire system account details",
                                ExceptionLevelEnum.Error,
                                false
                                );
                        }
                    }
                }

                return _userAccount;
            }
            // Setting a value disposes the previous account, even when the same instance is set
            // again.
            set
            {
                if (_userAccount != null)
                {
                    _userAccount.Dispose();
                    _userAccount = null;
                }

                _userAccount = value;
            }
        }

        /// <summary>
        /// Gets the singleton dispose strategy.
        /// </summary>
        /// <value>The dispose strategy enumerator identifier.</value>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                // The container disposes this singleton when it releases all objects, which in
                // turn disposes the account.
                return SingletonDisposeStrategyEnum.ObjectContainerReleaseAll;
            }
        }
        #endregion

        #region Methods (1)

        #region Methods (1) : Public Methods (1)

        /// <summary>
        /// Releases all resource used by this <see cref="T:PellaLor.Exchange.Security.SystemUserAccountProvider"></see> object.
        /// Call <see cref="M:System.IDisposable.Dispose"></see> when you are finished using the <see cref="T:PellaLor.Exchange.Security.SystemUserAccountProvider"></see>. The <see cref="M:System.IDisposable.Dispose"></see> method leaves the <see cref="T:PellaLor.Exchange.Security.SystemUserAccountProvider"></see> in an unusable state. After calling <see cref="M:System.IDisposable.Dispose"></see>, you must release all references to the <see cref="T:PellaLor.Exchange.Security.SystemUserAccountProvider"></see> so the garbage collector can reclaim the memory that the <see cref="T:PellaLor.Exchange.Security.SystemUserAccountProvider"></see> was occupying.
        /// </summary>
        public void Dispose()
        {
            // The held account and its password are disposed along with the provider.
            if (_userAccount != null)
            {
                _userAccount.Dispose();
                _userAccount = null;
            }

            GC.SuppressFinalize(this /* objRef */);
        }

        #endregion Methods (1) : Public Methods

        #endregion Methods
    }
}
