/*
 * Fixed set of message-type instances built on IntEnum, numbered 1 to 7, whose integer Value is
 * what SystemNotificationInfo serializes as MessageType. The constructor is protected, so only
 * this class and its subclasses can create further values.
 */
using PellaLor.Common;

namespace PellaLor.Enterprise.Administration.WebMethods.SystemNotifications.JSON
{
    public class EnterpriseMessageTypeEnum : IntEnum
    {
        #region properties
        protected const int MAX_INT = 6;
        #endregion properties

        #region init
        /// <summary>
        /// The name passed to the base is just the number as text; for example LicenseExpired gets
        /// the name "3".
        /// </summary>
        protected EnterpriseMessageTypeEnum(int value) : base (value, value.ToString()) { }
        #endregion init


        #region value assignment

        public static readonly EnterpriseMessageTypeEnum PossibleNetworkConnectionProblem = new EnterpriseMessageTypeEnum(1);
        public static readonly EnterpriseMessageTypeEnum MissingValidLicenses = new EnterpriseMessageTypeEnum(2);
        public static readonly EnterpriseMessageTypeEnum LicenseExpired = new EnterpriseMessageTypeEnum(3);
        public static readonly EnterpriseMessageTypeEnum LicenseAboutToExpire = new EnterpriseMessageTypeEnum(4);
        public static readonly EnterpriseMessageTypeEnum WindowsUpdate = new EnterpriseMessageTypeEnum(5);
        public static readonly EnterpriseMessageTypeEnum InstallationBlocked = new EnterpriseMessageTypeEnum(6);
        public static readonly EnterpriseMessageTypeEnum ExchangeUpdate = new EnterpriseMessageTypeEnum(7);
        #endregion value assignment
    }
}
