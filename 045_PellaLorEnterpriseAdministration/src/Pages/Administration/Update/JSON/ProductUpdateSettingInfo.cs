using PellaLor.Common.IO.Serialization.JSON;
using JsonWriter = PellaLor.Common.IO.Serialization.JSON.JsonWriter;
using IJSONWritableObject = PellaLor.Common.IO.Serialization.JSON.IJSONWritableObject;
using JsonAttributeSerializer = PellaLor.Common.IO.Serialization.JSON.JsonAttributeSerializer;
using JsonWriterExtensions = PellaLor.Common.IO.Serialization.JSON.JsonWriterExtensions;
using IJSONWritableObjectWithSurrogate = PellaLor.Common.IO.Serialization.JSON.IJSONWritableObjectWithSurrogate;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Update.JSON
{
	using ProductUpdateSetting = PellaLor.Common.Update.ProductUpdateSetting;

	/// <summary>
	/// A <see cref="IJSONWritableObject"/> which handles serialization of a <see cref="ProductUpdateSetting"/> instance.
	/// </summary>
	public sealed class ProductUpdateSettingInfo : IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		/// <summary>
		/// The <see cref="ProductUpdateSetting"/> instance in question.
		/// </summary>
		private readonly ProductUpdateSetting _settings;
		/// <summary>
		/// The language ID to use when rendering the localized strings.
		/// </summary>
		private readonly int _languageID;

		/// <summary>
		/// Initializes a new <see cref="ProductUpdateSettingInfo"/> instance.
		/// </summary>
		/// <param name="settings">The update settings object.</param>
		/// <param name="languageID">The language ID to use when rendering the localized strings.</param>
		internal ProductUpdateSettingInfo(ProductUpdateSetting settings, int languageID)
		{
			// No null check is made here, so a null settings object only fails later, when
			// JsonSerialize dereferences it.
			_settings = settings;
			// The language ID is kept rather than the strings themselves, so title and description
			// are resolved in this language each time the object is serialized, not at
			// construction.
			_languageID = languageID;
		}

		/// <summary>
		/// Writes the <see cref="ProductUpdateSetting"/> using the provided <see cref="JsonWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="JsonWriter"/> to use.</param>
		public void JsonSerialize(JsonWriter writer)
		{
			// The key names written here form the JSON the administration page reads. Renaming one
			// changes the output for every consumer. Title and Description are looked up on each
			// call.
			writer.Serialize(
				writer.CreateAttributeSerializer("UpdateGuid", _settings.ModuleGUID, true),
				writer.CreateAttributeSerializer("Title", _settings.GetModuleFullName(_languageID), true),
				writer.CreateAttributeSerializer("Description", _settings.GetModuleDescription(_languageID), true)
			);
		}
	}
}
