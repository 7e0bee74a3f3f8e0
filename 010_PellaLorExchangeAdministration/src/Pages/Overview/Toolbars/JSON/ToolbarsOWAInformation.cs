/*
 * Carries the OWA toolbar installation state to the browser as a JSON object with a single
 * Installed member.
 */
namespace PellaLor.Exchange.Administration.Pages.Overview.Toolbars.JSON
{
    #region Using Directives

    using System.Security;

    using PellaLor.Common.IO.Serialization.JSON;

    #endregion Using Directives

    public sealed class ToolbarsOWAInformation : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        #region Fields

        private readonly bool _isInstalled;

        #endregion Fields

        #region Constructors

        internal ToolbarsOWAInformation(bool isInstalled)
        {
            _isInstalled = isInstalled;
        }

        #endregion Constructors

        #region Interface PellaLor.Common.IO.Serialization.JSON.IJSONWritableObject

        /// <summary>
        /// Writes the stored flag under the attribute name Installed; the flag is fixed at
        /// construction, so every call writes the same value.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer("Installed", _isInstalled, true));
        }

        #endregion Interface PellaLor.Common.IO.Serialization.JSON.IJSONWritableObject
    }
}
