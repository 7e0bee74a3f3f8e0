/*
 * Wraps the three version values gathered by the diagnostics web method and writes them as one
 * JSON object with the attributes CurrentVersion, UpdateVersionList and VersionInfoList.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Administration.Pages.Help.Diagnostics.JSON
{
    public sealed class GetExchangeDiagnosticsInformationDataResponse : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        private readonly ExchangeServerVersionInfo _currentVersion;
        private readonly ExchangeServerVersionInfo[] _updateVersionList;
        private readonly ExchangeServerVersionInfoList _versionInfoList;

        /// <summary>
        /// Stores the references as given; the array is not copied, so later changes to it by the
        /// caller show up when the object is serialized.
        /// </summary>
        internal GetExchangeDiagnosticsInformationDataResponse(ExchangeServerVersionInfo currentVersion, ExchangeServerVersionInfo[] updateVersionList, ExchangeServerVersionInfoList versionInfoList)
        {
            _currentVersion = currentVersion;
            _updateVersionList = updateVersionList;
            _versionInfoList = versionInfoList;
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("CurrentVersion", _currentVersion, true),
                writer.CreateAttributeSerializer("UpdateVersionList", _updateVersionList, true),
                writer.CreateAttributeSerializer("VersionInfoList", _versionInfoList, true));
		}
    }
}
