/*
 * Writes the result of a directory path check as JSON with a single attribute, "valid", taken from
 * the flag fixed at construction.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Plugins.PolicyActions.DumpToFile.Web.JSON
{
	public sealed class DumpToFileDirectoryPathValidationResultData : IJSONWritableObject
	{
		private readonly bool _valid;

		internal DumpToFileDirectoryPathValidationResultData(bool valid)
		{
			_valid = valid;
		}

		#region Implementation of IJSONWritableObject

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("valid", _valid, true)
				);
		}

		#endregion
	}
}
