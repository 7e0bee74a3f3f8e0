/*
 * Turns catch-all mailbox records into a bindable list in which each record is paired with the
 * enterprise user it belongs to. The constructor looks up each record's UniqueUserID in the plugin
 * user list. It keeps only records whose user is found and is an IEnterpriseUser, so the list can
 * be shorter than its input. Each entry exposes the user's ID, and through IConvertible.ToType it
 * gives back the entry or its user; every other conversion throws.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
    public sealed class CatchAllMailboxInfoList : List<CatchAllMailboxInfoList.CatchAllMailboxInfoDataEntry>
    {
        /// <summary>
        /// Private, so a list can only be built from a record list and a user list.
        /// </summary>
        private CatchAllMailboxInfoList()
        {}

        /// <summary>
        /// The capacity is set to the input count, the most the list can hold. A null record list
        /// fails when Count is read, before the loop starts. Example: three records of which one
        /// has no matching user give a list of two.
        /// </summary>
        internal CatchAllMailboxInfoList(
            ExtendedSMTPFilteringCatchAllMailboxInfoList catchAllMailboxInfoList
            , PluginUserList userList
        ) : base(catchAllMailboxInfoList.Count)
        {
            foreach(ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailInfo in catchAllMailboxInfoList)
            {
                // The as cast turns a user of any other kind into null, so such a user is dropped
                // just like a missing one.
                IEnterpriseUser user = userList.GetUser(catchAllMailInfo.UniqueUserID) as IEnterpriseUser;
                if(user != null)
                {
                    this.Add(new CatchAllMailboxInfoDataEntry(catchAllMailInfo, user));
                }
            }
        }

        /// <summary>
        /// Pairs one catch-all record with its resolved user. The user stays private and can be
        /// reached only through UniqueID and ToType.
        /// </summary>
        public sealed class CatchAllMailboxInfoDataEntry : IConvertible
        {
            public readonly ExtendedSMTPFilteringCatchAllMailboxInfo CatchAllMailInfo;

            private readonly IEnterpriseUser _user;

            internal CatchAllMailboxInfoDataEntry(ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailInfo, IEnterpriseUser user)
            {
                this.CatchAllMailInfo = catchAllMailInfo;
                _user = user;
            }

            /// <summary>
            /// This is the user's ID, not an ID taken from the record.
            /// </summary>
            public Guid UniqueID
            {
                get { return _user.UniqueID; }
            }

            public TypeCode GetTypeCode()
            {
                // Object tells conversion code that there is no matching primitive type, so the
                // ToX members below are not the way in.
                return TypeCode.Object;
            }

            public bool ToBoolean(IFormatProvider provider)
            {
                // Like every ToX member except ToType, this refuses the conversion with
                // InvalidCastException.
                throw new InvalidCastException();
            }

            public byte ToByte(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public char ToChar(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public DateTime ToDateTime(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public decimal ToDecimal(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public double ToDouble(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public short ToInt16(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public int ToInt32(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public long ToInt64(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public sbyte ToSByte(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public float ToSingle(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public string ToString(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            /// <summary>
            /// The only conversion that can succeed. Asking for the entry type returns the entry
            /// itself. Asking for IEnterpriseUser, IPluginMailEnabledEntity or
            /// IPluginUserDirectoryEntity returns the stored user. Any other type throws
            /// ArgumentException, not the InvalidCastException of the other members.
            /// </summary>
            public object ToType(Type conversionType, IFormatProvider provider)
            {
                if (conversionType == typeof(CatchAllMailboxInfoDataEntry))
                {
                    return this;
                }
                if (conversionType == typeof(IEnterpriseUser) || conversionType == typeof(IPluginMailEnabledEntity) || conversionType == typeof(IPluginUserDirectoryEntity))
                {
                    return _user;
                }
                throw new ArgumentException("Cannot convert to " + conversionType);
            }

            public ushort ToUInt16(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public uint ToUInt32(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }

            public ulong ToUInt64(IFormatProvider provider)
            {
                throw new InvalidCastException();
            }
        }
    }
}
