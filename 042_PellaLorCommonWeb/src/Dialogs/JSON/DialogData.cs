/*
 * Holds the four values BaseDialog sends back for a dialog request. They are read-only after
 * construction, so one instance can be serialized as it is.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.Dialogs.JSON
{
    public sealed class DialogData
    {
        #region Constructors and Destructors

        public DialogData(String title, String body, String footer, NameValueCollection i18)
        {
            _title = title;
            _body = body;
            _footer = footer;
            // The collection reference is kept as given. BaseDialog passes its cached per-language
            // collection, so any change to it would show in every later response for that
            // language.
            _i18 = i18;
        }

        #endregion Constructors and Destructors

        #region Fields

        private readonly String _title;
        private readonly String _body;
        private readonly String _footer;
        private readonly NameValueCollection _i18;

        #endregion Fields

        #region Properties

        public String Title
        {
            get
            {
                return _title;
            }
        }

        public String Body
        {
            get
            {
                return _body;
            }
        }

        public String Footer
        {
            get
            {
                return _footer;
            }
        }

        public NameValueCollection i18
        {
            get
            {
                return _i18;
            }
        }

        #endregion Properties
    }
}
