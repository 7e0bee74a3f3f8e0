/*
 * Base for dialogs that answer a request with one JSON object holding a title, an HTML body, a
 * footer and a set of localized strings. The constructor builds the title, the footer and the
 * string set once for every available language. It keeps them in arrays indexed by language
 * position, so the per-request getters only look them up. ProcessRequestCallback asks
 * GetDialogData for a DialogData and serializes it through JSONHelper. Subclasses can override
 * GetDialogData to build their data another way or to report an error code.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Dialogs.JSON;

namespace PellaLor.Common.Web.Dialogs
{
    public abstract class BaseDialog<TREQUESTCONTEXT> : BaseResourceTemplate<TREQUESTCONTEXT>, IDialog where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors and Destructors

        protected BaseDialog(String name, TemplateTypeEnum templateType) : this(name, name, templateType)
        {
        }

        protected BaseDialog(String name)
            : this(name, name)
        {
        }

        protected BaseDialog(String name, String templateName) : this(name, templateName, TemplateTypeEnum.Dialog)
        {
        }

        /// <summary>
        /// The initializers are virtual calls made from this base constructor, so the overrides run
        /// before any derived constructor body. They may rely only on their languageID argument and
        /// on static data. Each language costs one call per initializer; with three languages that
        /// is nine calls per dialog instance.
        /// </summary>
        protected BaseDialog(String name, String templateName, TemplateTypeEnum templateType) : base(name, templateName, templateType)
        {
            for (int i = 0, l = TextResource.AvailableLanguages.Length; i != l; ++i)
            {
                _footerTemplates[i] = InitializeFooterTemplate(TextResource.AvailableLanguages[i]);
                _titleTemplates[i] = InitializeTitleTemplate(TextResource.AvailableLanguages[i]);
                _i18[i] = InitializeI18(TextResource.AvailableLanguages[i]);
            }
        }

        #endregion Constructors and Destructors

        #region Methods

        protected abstract String InitializeFooterTemplate(Int32 languageID);

        protected abstract String InitializeTitleTemplate(Int32 languageID);

        protected String GetTitleTemplate(TREQUESTCONTEXT handlerContext)
        {
            return GetTitleTemplate(handlerContext.LanguageID);
        }

        protected String GetTitleTemplate(Int32 languageID)
        {
            // GetLanguageIndex must return the language's position in
            // TextResource.AvailableLanguages, because the constructor filled these arrays in that
            // order.
            return (_titleTemplates[GetLanguageIndex(languageID)]);
        }

        protected NameValueCollection GetI18Collection(TREQUESTCONTEXT handlerContext)
        {
            return (GetI18Collection(handlerContext.LanguageID));
        }

        protected NameValueCollection GetI18Collection(Int32 languageID)
        {
            return (_i18[GetLanguageIndex(languageID)]);
        }

        protected String GetFooterTemplate(TREQUESTCONTEXT handlerContext)
        {
            return GetFooterTemplate(handlerContext.LanguageID);
        }

        protected String GetFooterTemplate(Int32 languageID)
        {
            return (_footerTemplates[GetLanguageIndex(languageID)]);
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Field initializers run before the base constructor, so these arrays already exist when
        /// the constructor loop fills them.
        /// </summary>
        private readonly String[] _footerTemplates = new String[TextResource.AvailableLanguages.Length];
        private readonly String[] _titleTemplates = new String[TextResource.AvailableLanguages.Length];
        private readonly NameValueCollection[] _i18 = new NameValueCollection[TextResource.AvailableLanguages.Length];

        #endregion Fields

        #region Properties

        protected override String DefaultContentType
        {
            get
            {
                return "application/json";
            }
        }

        #endregion Properties

        #region Other Methods

        protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
        {
            DialogData dialogData;
            HttpErrorCodeEnum retValue = GetDialogData(handlerContext, out dialogData);

            // A GetDialogData override may leave dialogData null. Then nothing is written and only
            // its error code is returned.
            if (dialogData != null)
            {
                JSONHelper.OutputJSON(handlerContext, dialogData);
            }

            return retValue;
        }

        protected virtual HttpErrorCodeEnum GetDialogData(TREQUESTCONTEXT handlerContext, out DialogData dialogData)
        {
            return GetDialogData(handlerContext.LanguageID, out dialogData);
        }

        private HttpErrorCodeEnum GetDialogData(Int32 languageID, out DialogData dialogData)
        {
            // The string collection is the cached per-language instance, so every response in that
            // language shares the same object.
            dialogData = new DialogData(GetTitleTemplate(languageID), GetHtmlTemplate(languageID), GetFooterTemplate(languageID), GetI18Collection(languageID));
            return HttpErrorCodeEnum.OK;
        }

        #endregion Other Methods
    }
}
