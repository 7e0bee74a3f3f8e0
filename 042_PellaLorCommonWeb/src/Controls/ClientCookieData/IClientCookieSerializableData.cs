namespace PellaLor.Common.Web.Controls.ClientCookieData
{
	/// <summary>
	/// Interface for an object which can be serialized and stored in cookies.
	/// </summary>
	public interface IClientCookieSerializableData
	{
		/// <summary>
		/// Loads the data from cookies. Returns false when the data cannot be read, so callers must
		/// not use it then.
		/// </summary>
		bool TryDeserialize(ClientCookieDataManager dataManager);

		/// <summary>
		/// Stores the data in cookies.
		/// </summary>
		/// <param name="dataManager"></param>
		void Serialize(ClientCookieDataManager dataManager);

		/// <summary>
		/// Removes the data (stored in cookies).
		/// </summary>
		void Remove(ClientCookieDataManager dataManager);
	}
}
