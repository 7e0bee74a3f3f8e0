using System;
using System.Collections.Generic;

using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Policy;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Exchange.Data {
	/// <summary>
	/// Useful to get data from database
	/// </summary>
	internal sealed class ExchangeDataManager : EnterpriseDataManager, IExchangeDataManager {

		#region Constructing and Destructing this class

		/// <summary>
		/// The new instance is not kept here. Current returns null whenever DataManager.Current is
		/// not an ExchangeDataManager.
		/// </summary>
		static ExchangeDataManager() {
			new ExchangeDataManager();
		}

		/// <summary>
		/// Hidden default constructor
		/// </summary>
		internal ExchangeDataManager() {
		}
		#endregion

		#region Public methods and properties

		/// <summary>
		/// Retrieves the database state of a user by its unique ID.
		/// </summary>
		/// <param name="uniqueID">Unique ID of the user.</param>
		/// <param name="userDBState">The state of the user in the database.</param>
		/// <returns>The result of the current provider.</returns>
		public bool GetUserDBStateByUniqueID(Guid uniqueID, out ExchangeUserDatabaseState userDBState) {
			// The as cast gives null when the current provider does not implement
			// IExchangeDataProvider, and the call then throws NullReferenceException.
			return (CurrentProvider as IExchangeDataProvider).GetUserDBStateByUniqueID(uniqueID, out userDBState);
		}

		public List<Pair<string, string>> GetSEMv3Configuration(string key) {
			// The as cast gives null when the current provider does not implement
			// ISEMv3DatabaseConversionProvider, and the call then throws NullReferenceException.
			return (CurrentProvider as ISEMv3DatabaseConversionProvider).GetSEMv3Configuration(key);
		}

		/// <summary>
		/// Hides the base Current, so code that reaches Current through the base type gets the
		/// untyped manager.
		/// </summary>
		public static new ExchangeDataManager Current {
			get {
				return DataManager.Current as ExchangeDataManager;
			}
		}
		#endregion
	}
}
