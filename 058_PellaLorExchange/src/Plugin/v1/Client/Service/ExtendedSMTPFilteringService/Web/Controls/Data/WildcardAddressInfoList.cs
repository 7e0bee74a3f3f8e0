using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
    /// <summary>
    /// Pairs each mailbox's wildcard address setting with its user directory entry for data binding, as
    /// <see cref="CatchAllMailboxInfoList"/> pairs the catch-all mailboxes.
    /// </summary>
    public sealed class WildcardAddressInfoList : List<WildcardAddressInfoList.WildcardAddressInfoDataEntry>
    {
        internal WildcardAddressInfoList(
            ExtendedSMTPFilteringWildcardAddressInfoList wildcardAddressInfoList
            , PluginUserList userList
        ) : base(wildcardAddressInfoList.Count)
        {
            foreach (ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo in wildcardAddressInfoList)
            {
                IEnterpriseUser user = userList.GetUser(wildcardAddressInfo.UniqueUserID) as IEnterpriseUser;
                // Settings whose user is missing or is not an enterprise user are skipped.
                if (user != null)
                {
                    this.Add(new WildcardAddressInfoDataEntry(wildcardAddressInfo, user));
                }
            }
        }

        /// <summary>
        /// The grid's templates convert the row's entry through ToType to the entry itself or to its user.
        /// </summary>
        public sealed class WildcardAddressInfoDataEntry : IConvertible
        {
            public readonly ExtendedSMTPFilteringWildcardAddressInfo WildcardAddressInfo;

            private readonly IEnterpriseUser _user;

            internal WildcardAddressInfoDataEntry(ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo, IEnterpriseUser user)
            {
                this.WildcardAddressInfo = wildcardAddressInfo;
                _user = user;
            }

            public Guid UniqueID
            {
                get { return _user.UniqueID; }
            }

            public object ToType(Type conversionType, IFormatProvider provider)
            {
                if (conversionType == typeof(WildcardAddressInfoDataEntry))
                {
                    return this;
                }
                if (conversionType == typeof(IEnterpriseUser) || conversionType == typeof(IPluginMailEnabledEntity) || conversionType == typeof(IPluginUserDirectoryEntity))
                {
                    return _user;
                }
                throw new ArgumentException("Cannot convert to " + conversionType);
            }

            public TypeCode GetTypeCode() { return TypeCode.Object; }
            public bool ToBoolean(IFormatProvider provider) { throw new InvalidCastException(); }
            public byte ToByte(IFormatProvider provider) { throw new InvalidCastException(); }
            public char ToChar(IFormatProvider provider) { throw new InvalidCastException(); }
            public DateTime ToDateTime(IFormatProvider provider) { throw new InvalidCastException(); }
            public decimal ToDecimal(IFormatProvider provider) { throw new InvalidCastException(); }
            public double ToDouble(IFormatProvider provider) { throw new InvalidCastException(); }
            public short ToInt16(IFormatProvider provider) { throw new InvalidCastException(); }
            public int ToInt32(IFormatProvider provider) { throw new InvalidCastException(); }
            public long ToInt64(IFormatProvider provider) { throw new InvalidCastException(); }
            public sbyte ToSByte(IFormatProvider provider) { throw new InvalidCastException(); }
            public float ToSingle(IFormatProvider provider) { throw new InvalidCastException(); }
            public string ToString(IFormatProvider provider) { throw new InvalidCastException(); }
            public ushort ToUInt16(IFormatProvider provider) { throw new InvalidCastException(); }
            public uint ToUInt32(IFormatProvider provider) { throw new InvalidCastException(); }
            public ulong ToUInt64(IFormatProvider provider) { throw new InvalidCastException(); }
        }
    }
}
