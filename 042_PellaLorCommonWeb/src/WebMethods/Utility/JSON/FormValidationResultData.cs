/*
 * Serializes one boolean under a chosen attribute name, "valid" by default, giving form validators
 * a JSON answer for a single field.
 */
#region

using PellaLor.Common.IO.Serialization.JSON;

#endregion

namespace PellaLor.Common.Web.WebMethods.Utility.JSON
{
	internal sealed class FormValidationResultData : IJSONWritableObject
	{
		private readonly string _fieldName;
		private readonly bool _result;

		internal FormValidationResultData(bool result, string fieldName="valid")
		{
			_result = result;
			_fieldName = fieldName;
		}

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer(_fieldName, _result, true));
		}
	}
}
