/*
 * Holds the result of checking a regular expression, written as JSON. A valid result carries
 * "valid": true with the regex; an invalid one carries only "valid": false.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON
{
	public sealed class RegularExpressionValidationResultData : IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		private readonly string _regex;

		/// <summary>
		/// A null regex is what marks the result invalid, so CreateValid(null) would serialize as
		/// invalid too.
		/// </summary>
		private RegularExpressionValidationResultData(string regex)
		{
			_regex = regex;
		}

		internal static RegularExpressionValidationResultData CreateValid(string regex)
		{
			return new RegularExpressionValidationResultData(regex);
		}

		internal static RegularExpressionValidationResultData CreateInvalid()
		{
			return new RegularExpressionValidationResultData(null);
		}

		#region IJSONWritableObject Members
		public void JsonSerialize(JsonWriter writer)
		{
			if (_regex != null)
			{
				writer.Serialize(
					writer.CreateAttributeSerializer("valid", true, true),
					writer.CreateAttributeSerializer("regex", _regex, true)
					);
			}
			else
			{
				writer.Serialize(
					writer.CreateAttributeSerializer("valid", false, true)
					);
			}
		}
		#endregion
	}
}
