using System;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>
	/// Builds the address of an update request: which product asks, from which last-seen number
	/// on, and with which update key. The update server's address comes from the application
	/// setting "ProductUpdateServerUrl".
	/// </summary>
	public abstract class ProductUpdateRequestBuilder
	{
		#region constants
		/// <summary>
		/// Name of the application setting that holds the update server's address.
		/// </summary>
		public const string UPDATE_SERVER_URL_SETTING = "ProductUpdateServerUrl";

		/// <summary>
		/// The vendor's update server, used when the application setting is missing.
		/// </summary>
		private const string DEFAULT_UPDATE_SERVER_URL = "http://update.vendor.example/Enterprise/Service.axd?Action=QueryUpdate";
		#endregion

		#region members
		private string _productName = string.Empty;
		private string _updateKey = string.Empty;
		private string _updateServerUrl;
		#endregion

		#region constructor
		/// <summary>
		/// Reads the update server's address from the application settings of the product
		/// (<see cref="PellaLor.Common.Configuration.AppSettings"/>, by default the program's).
		/// </summary>
		protected ProductUpdateRequestBuilder()
		{
			string url = PellaLor.Common.Configuration.AppSettings[UPDATE_SERVER_URL_SETTING];
			_updateServerUrl = string.IsNullOrEmpty(url) ? DEFAULT_UPDATE_SERVER_URL : url;
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets the protocol version the builder writes.
		/// </summary>
		public abstract int ProtocolVersion { get; }

		/// <summary>
		/// Gets or sets the update name of the product that asks for updates.
		/// </summary>
		public string ProductName
		{
			get { return _productName; }
			set { _productName = value ?? string.Empty; }
		}

		/// <summary>
		/// Gets or sets the last-seen number the client already has; the server lists only files
		/// newer than it.
		/// </summary>
		public long LastSeenNumber { get; set; }

		/// <summary>
		/// Gets or sets whether the request comes from a scheduled (automatic) check.
		/// </summary>
		public bool IsAutoUpdate { get; set; }

		/// <summary>
		/// Gets or sets the update (licence) key sent with the request; empty for free files.
		/// </summary>
		public string UpdateKey
		{
			get { return _updateKey; }
			set { _updateKey = value ?? string.Empty; }
		}

		/// <summary>
		/// Gets or sets the address of the update server.
		/// </summary>
		public string UpdateServerUrl
		{
			get { return _updateServerUrl; }
			set { _updateServerUrl = value; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Builds the address of the update request.
		/// </summary>
		/// <returns>The request address.</returns>
		public abstract string BuildUpdateRequestUrl();
		#endregion
	}
}
