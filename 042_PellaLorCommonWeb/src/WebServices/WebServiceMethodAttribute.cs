using System;

namespace PellaLor.Common.Web.WebServices
{
    /// <summary>
    ///     This class describes the public methods of a web service.
    ///     The id is set to the localisation id of the method description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class WebServiceMethodAttribute : Attribute
    {
        #region Private Members

        /// <summary>
        /// Descriptions are always looked up in English.
        /// </summary>
        private const int _languageID = (int) Functions.IdAndValueFields.Language.English;

        private readonly int _textID;

        #endregion

        #region Constructor

        /// <summary>
        ///     Description attribute constructor for web service
        /// </summary>
        /// <param name="textID">Local resource string to describe the methods functionality</param>
        public WebServiceMethodAttribute(int textID)
        {
            // The ID refers to a text resource describing the method; it is not checked here.
            _textID = textID;
        }

        #endregion

        #region Get/Set Methods

        /// <summary>
        ///     Method description ID which is used to get text
        ///     from Text recource. The default lanuague is set to English in this version.
        /// </summary>
        public int TextID
        {
            get { return _textID; }
        }

        #endregion
    }
}
