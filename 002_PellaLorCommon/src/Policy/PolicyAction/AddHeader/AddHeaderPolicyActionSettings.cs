using System;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.PolicyAction.AddHeader
{
	/// <summary>
	/// Settings used by the add header policy action.
	/// </summary>
	[Serializable]
	public sealed class AddHeaderPolicyActionSettings : Data.Settings, Plugin.v1.IAutomateSerialization, IPolicyActionSettings
	{
		#region Constants

		/// <summary>
		/// Specifies the default name of the header to be added which indicates the mail direction the mail was processed in.
		/// </summary>
		internal const string DEFAULT_MAILDIRECTION_HEADER_NAME = "X-PellaLor-Direction";

		/// <summary>
		/// Specifies the default name of the header to be added.
		/// </summary>
		internal const string DEFAULT_HEADER_NAME = "X-PellaLor-Result";

		/// <summary>
		/// Specifies the default value of the header to be added to an accepted e-mail.
		/// </summary>
		internal const string DEFAULT_HEADER_VALUE_ACCEPT = "E-mail accepted (%reason%)";

		/// <summary>
		/// Specifies the default value of the header to be added to an blocked e-mail.
		/// </summary>
		internal const string DEFAULT_HEADER_VALUE_BLOCK = "E-mail blocked (%reason%)";

		/// <summary>
		/// A constant specifying the default value for processing plugin specific filter result headers. A value
		/// of <see langword="true"/> results in adding filter result headers to the processed e-mail; otherwise
		/// <see langword="false"/>.
		/// </summary>
		internal const bool DEFAULT_APPLY_FILTER_HEADERS = true;

		#endregion

		#region Fields

		/// <summary>
		/// Get or set the name of the header which is added to the e-mail.
		/// </summary>
		public string HeaderName = DEFAULT_HEADER_NAME;

		/// <summary>
		/// Get or set the value of the header which is added to the e-mail.
		/// </summary>
		public string HeaderValue = string.Empty;

		/// <summary>
		/// Get or set whether to append filter specific headers (beginning with X-PellaLor-...) to the processed e-mail.
		/// <para>Note: This is only applicable to the add header policy action.</para>
		/// </summary>
		public bool ApplyFilterHeaders = DEFAULT_APPLY_FILTER_HEADERS;

		#endregion

		#region Constructors

		/// <summary>
		/// Intializes a new instace of <see cref="AddHeaderPolicyActionSettings"/>.
		/// </summary>
		public AddHeaderPolicyActionSettings()
		{
		}

		/// <summary>
		/// Intializes a new instace of <see cref="AddHeaderPolicyActionSettings"/>.
		/// </summary>
		/// <param name="clone">The object from which to clone.</param>
		private AddHeaderPolicyActionSettings(AddHeaderPolicyActionSettings clone)
		{
			HeaderName = clone.HeaderName;
			HeaderValue = clone.HeaderValue;
			ApplyFilterHeaders = clone.ApplyFilterHeaders;
		}

#if !COMPACTFRAMEWORK
		/// <summary>
		/// Initializes a new instance of the <see cref="AddHeaderPolicyActionSettings"/> class. 
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public AddHeaderPolicyActionSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
#endif

		#endregion

		#region Public methods

		/// <summary>
		/// Serializes the settings using the specified JSON writer.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("HeaderName", HeaderName, true),
				writer.CreateAttributeSerializer("HeaderValue", HeaderValue, true),
				writer.CreateAttributeSerializer("ApplyFilterHeaders", ApplyFilterHeaders, true)
			);
		}

		/// <summary>
		/// Performs application-defined tasks associated with deserializing.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("HeaderName", delegate(string v) { HeaderName = v;}, HeaderName, true),
				reader.CreateAttributeDeserializer("HeaderValue", delegate(string v) { HeaderValue = v;}, HeaderValue, true),
				reader.CreateAttributeDeserializer("ApplyFilterHeaders", delegate(bool v) { ApplyFilterHeaders = v; }, ApplyFilterHeaders, true)
			);
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		public IPolicyActionSettings Clone()
		{
			return new AddHeaderPolicyActionSettings(this);
		}

		/// <summary>
		/// Returns a value indicating whether the settings are valid.
		/// </summary>
		public bool Validate()
		{
			return !String.IsNullOrEmpty(HeaderName) && !String.IsNullOrEmpty(HeaderValue);
		}
		#endregion
	}
}
