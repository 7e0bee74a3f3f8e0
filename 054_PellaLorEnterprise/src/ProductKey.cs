/*
 * Holds one product key that only Parse builds, from pipe-separated data. Both checksums in the
 * data must match before any field is set. The read-only properties expose the parsed fields.
 */
using System;
using System.Data.SqlClient;
using Microsoft.Win32;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Tools.Security;

namespace PellaLor.Enterprise
{
	public class ProductKey
	{
		#region Private members

		private string mKey;
		private string mKeyName;
		private DateTime mStartDate;
		private DateTime mEndDate;
		private PRODUCTKEY_TYPE mKeyType;
		private string mKeyData;

		#endregion

		#region Public properties
		
		public string Key
		{
			get
			{
				return mKey;
			}
		}
		
		public string KeyName
		{
			get
			{
				return mKeyName;
			}
		}
		
		public DateTime StartDate
		{
			get
			{
				return mStartDate;
			}
		}
		
		public DateTime EndDate
		{
			get
			{
				return mEndDate;
			}
		}
		
		public string KeyData
		{
			get
			{
				return mKeyData;
			}
		}
		
		public PRODUCTKEY_TYPE Type
		{
			get
			{
				return mKeyType;
			}
		}
		
		public int MailboxCount
		{
			get
			{
				// For these two types, the data field must be an integer, or Convert.ToInt32
				// throws a FormatException; every other type reports 0.
				if(mKeyType == PRODUCTKEY_TYPE.adMailboxKey || mKeyType == PRODUCTKEY_TYPE.adVIRUSfighterKey)
				{
					return Convert.ToInt32(mKeyData);
				}
				return 0;
			}
		}

		#endregion

		#region Statics

		public static ProductKey Parse(string productKey, string keyData)
		{
			// Fields are positional: 0 start, 1 first checksum, 2 name, 3 type, 4 data, 5 second
			// checksum, 6 end. Data such as "a|b|c" throws IndexOutOfRangeException at pieces[6].
			string[] pieces = keyData.Split('|');
			// ToLocalTime treats the parsed value, whose kind is unspecified, as UTC. Dates are
			// parsed before the checksums are tested, so a bad date throws FormatException.
			DateTime start = DateTime.ParseExact(pieces[0], "yyyyMMddHHmm", System.Globalization.CultureInfo.CurrentCulture).ToLocalTime();
			DateTime end = DateTime.ParseExact(pieces[6], "yyyyMMddHHmm", System.Globalization.CultureInfo.CurrentCulture).ToLocalTime();
			string sum1 = Cryptography.Hasish(pieces[0] + pieces[2] + pieces[3] + pieces[4] + pieces[6]);
            if(sum1 != pieces[1])
			{
				throw new ArgumentException("Invalid product key data","keyData");
			}
			// The second checksum chains the first with Configuration.Identity and the key string,
			// so data that passes for one key or identity fails for another.
			string sum2 = Cryptography.Hasish(sum1 + Configuration.Identity + productKey);
			if(sum2 != pieces[5])
			{
				throw new ArgumentException("Invalid product key data","keyData");
			}
			ProductKey result = new ProductKey();
			result.mKey = productKey;
			result.mEndDate = end;
			result.mKeyData = pieces[4];
			result.mKeyName = pieces[2];
			result.mKeyType = (PRODUCTKEY_TYPE)Convert.ToInt32(pieces[3]);
			result.mStartDate = start;
			return result;
		}

		#endregion
	}
}
