/*
 * Carries the outcome of a mailbox import as a JSON object with a single Success attribute,
 * written through the JsonWriter it is handed.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes.JSON
{
    #region class ImportMailboxesResponseData

    /// <summary>
    /// Class implementing the JSON DTO object for a request asking for mailbox import result.
    /// </summary>
    /// <remarks>This class cannot be inherited.</remarks>
    /// <seealso cref="PellaLor.Common.IO.Serialization.JSON.IJSONWritableObject"/>
    internal sealed class ImportMailboxesResponseData
        :
            IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        #region class fields

        /// <summary>
        /// Set once in the constructor and never changed, so the object always reports the result
        /// it was created with.
        /// </summary>
        private readonly bool _success;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportMailboxesResponseData"/> class.
        /// </summary>
        /// <param name="success"><c>true</c> if the import was successful, otherwise <c>false</c>.</param>
        public ImportMailboxesResponseData(bool success)
        {
            _success = success;
        }

        #endregion

        #region IJSONWritableObject interface implementation

        /// <summary>
        /// Writes exactly one attribute, named Success, holding the stored flag. The receiving side
        /// reads that name, so renaming it changes the response format.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("Success", _success, true));
        }

        #endregion
    }

    #endregion
}
