/*
 * Marks a web service method, at most once per method, with the numeric text ID of its
 * description. The ID is fixed by the constructor and exposed read-only through TextID.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Web.Controls.WebServices
{
    /// <summary>
    /// Attribute, which contains information about webservice methods
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class WebServiceMethodAttribute : Attribute
    {


        #region Constants

        private const int _languageID = 2057;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="textID">Text ID of the method description</param>
        public WebServiceMethodAttribute( int textID )
        {
            // Stored as given, with no range check.
            _textID = textID;
        }

        #endregion


        #region Properties. Accessors ------------

        private readonly int _textID;
        /// <summary>
        /// Text ID of the method description
        /// </summary>
        public int TextID { get { return _textID; } }
       
       #endregion
    }
}
