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

        protected EnterpriseLicenseDataList()
        { }

        protected EnterpriseLicenseDataList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
#endif
