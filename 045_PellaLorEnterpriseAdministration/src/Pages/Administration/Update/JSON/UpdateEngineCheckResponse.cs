using PellaLor.Common.IO.Serialization.JSON;
using JsonWriter = PellaLor.Common.IO.Serialization.JSON.JsonWriter;
using IJSONWritableObject = PellaLor.Common.IO.Serialization.JSON.IJSONWritableObject;
using IJSONWritableObjectWithSurrogate = PellaLor.Common.IO.Serialization.JSON.IJSONWritableObjectWithSurrogate;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Update.JSON
{
	/// <summary>
	/// A <see cref="IJSONWritableObject"/> which handles serialization of an update engine check response.
	/// </summary>
	public sealed class UpdateEngineCheckResponse : IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		/// <summary>
		/// Whether there is an update available or not.
		/// </summary>
		private readonly bool _isUpdateAvailable;
		/// <summary>
		/// The update description.
		/// </summary>
		private readonly string _updateDescription;
		/// <summary>
		/// Whether it is necessary to restart the server after the update has been installed.
		/// </summary>
		private readonly bool _requiresRestart;

		/// <summary>
		/// Initializes a new <see cref="UpdateEngineCheckResponse"/> instance.
		/// </summary>
		/// <param name="isUpdateAvailable">Whether there is an update available or not.</param>
		/// <param name="updateDescription">The update description.</param>
		/// <param name="requiresRestart">Whether it is necessary to restart the server after the update has been installed.</param>
		internal UpdateEngineCheckResponse(bool isUpdateAvailable, string updateDescription, bool requiresRestart)
		{
			// The constructor is internal, so instances come only from this assembly. No argument
			// is checked.
			_isUpdateAvailable = isUpdateAvailable;
			// The description is stored as given and may be null or empty. It is written as is
			// under the Description key, whether or not an update is available.
			_updateDescription = updateDescription;
			// RequiresRestart is kept independent of UpdateAvailable, so both flags are always
			// written, even when no update exists.
			_requiresRestart = requiresRestart;
		}

		/// <summary>
		/// Writes the update check response using the provided <see cref="JsonWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="JsonWriter"/> to use.</param>
		public void JsonSerialize(JsonWriter writer)
		{
			// The output is always the same three keys, whatever the values. Consumers can rely on
			// UpdateAvailable, Description and RequiresRestart being present, so renaming any of
			// them changes the contract.
			writer.Serialize(
				writer.CreateAttributeSerializer("UpdateAvailable", _isUpdateAvailable, true),
				writer.CreateAttributeSerializer("Description", _updateDescription, true),
				writer.CreateAttributeSerializer("RequiresRestart", _requiresRestart, true)
			);
		}
	}
}
