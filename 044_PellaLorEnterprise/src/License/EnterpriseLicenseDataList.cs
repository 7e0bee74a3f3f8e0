#if !COMMUNITY
namespace PellaLor.Enterprise.License
{
    using System;
    using System.Security.Cryptography;
    using System.Runtime.Serialization;

    using PellaLor.Common.Security;
    using PellaLor.Common.License;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;

    [Serializable]
    public abstract class EnterpriseLicenseDataList : LicenseDataList
    {
        public abstract void HasValidLicense(MailFilterLicenseTypeRequiredEnum keyType, out LicenseKeyCheckStateEnum state, out UInt32 licensedMailboxCount);

        public abstract void HasValidLicense(MailFilterLicenseTypeRequiredEnum keyType, UInt32 activeMailboxCount, out LicenseKeyCheckStateEnum state, out UInt32 licensedMailboxCount, Guid usergroupID);

        /// <summary>
        /// The licence state of a combined type: the keys of each type it names, the first one that is not valid
        /// giving the state.
        /// </summary>
        protected void HasValidCombinedLicense(MailFilterLicenseTypeRequiredEnum keyType, UInt32 activeMailboxCount, out LicenseKeyCheckStateEnum state, out UInt32 licensedMailboxCount, Guid usergroupID)
        {
            state = LicenseKeyCheckStateEnum.NoInformation;
            licensedMailboxCount = 0;
            foreach (MailFilterLicenseTypeRequiredEnum named in new[] { MailFilterLicenseTypeRequiredEnum.AntiSpam, MailFilterLicenseTypeRequiredEnum.AntiVirus })
            {
                if ((keyType & named) == named)
                {
                    HasValidLicense(named, activeMailboxCount, out state, out licensedMailboxCount, usergroupID);
                    if ((state & LicenseKeyCheckStateEnum.ValidKey) != LicenseKeyCheckStateEnum.ValidKey)
                        break;
                }
            }
        }

        protected EnterpriseLicenseDataList()
        { }

        protected EnterpriseLicenseDataList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
#endif
