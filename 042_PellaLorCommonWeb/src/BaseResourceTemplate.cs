/*
 * Base class for handlers that serve one text template. The constructor loads the template once
 * and stores a post-processed copy for every language in TextResource.AvailableLanguages, in an
 * array indexed in parallel with that list. Requests pick a copy by language through
 * GetLanguageIndex. The etag combines the lowercased Name with the request's language, so each
 * language is cached separately.
 */
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web {
    public abstract class BaseResourceTemplate<TREQUESTCONTEXT> : BaseRequestHandler<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext {
        protected const int BROWSER_CACHE_TIME_SECONDS = int.MinValue; // ie browser cache time equals users logged in session
        public readonly string Name;

        protected BaseResourceTemplate(string name, TemplateTypeEnum templateType)
            : this(name, name, templateType) {
        }

        /// <summary>
        /// Slot i holds the template for AvailableLanguages[i].
        /// </summary>
        private readonly string[] _htmlTemplate = new string[TextResource.AvailableLanguages.Length];

        protected BaseResourceTemplate(string name, string templateName, TemplateTypeEnum templateType)
            : base() {

            Name = name.ToLowerInvariant();
            string content = TemplateHelper.LoadTemplate(templateName, templateType);

            for (int i = 0, end = TextResource.AvailableLanguages.Length; i != end; ++i) {
                int languageID = TextResource.AvailableLanguages[i];
                // PostProcessContentTemplate is virtual and runs here in the base constructor, so
                // an override executes before the derived class's constructor body.
                _htmlTemplate[i] = PostProcessContentTemplate(content, languageID);
            }
        }

        /// <summary>
        /// Returns null by default; BaseHtmlControl stores one result per language.
        /// </summary>
        protected virtual NameValueCollection InitializeI18(int languageID) {
            return null;
        }

        /// <summary>
        /// This is for support of nested controls. Override and add code that searches for
        /// children holders, loads those and includes within the current html template.
        /// </summary>
        /// <param name="dialogTemplate">Html template to modify with inner components</param>
        /// <returns>Html template with nested html components</returns>
        protected virtual string PostProcessContentTemplate(string dialogTemplate, int languageID) {
            return dialogTemplate;
        }

        protected override bool SupportsCaching {
            get { return true; }
        }
        protected override string DefaultContentType {
            get { return "text/html"; }
        }

        protected override void GetBrowserCacheValues(TREQUESTCONTEXT handlerContext, out string etag, out int secondsInCache) {
            etag = new EtagBuilder(Name).Append(handlerContext.LanguageID).ToString();
            secondsInCache = BROWSER_CACHE_TIME_SECONDS;
        }

        protected string GetHtmlTemplate(TREQUESTCONTEXT handlerContext) {
            return GetHtmlTemplate(handlerContext.LanguageID);
        }
        protected string GetHtmlTemplate(int languageID) {
            return _htmlTemplate[GetLanguageIndex(languageID)];
        }

        /// <summary>
        /// Linear search over the available languages; an ID not in the list falls back to the
        /// index of language ID 2057.
        /// </summary>
        protected static int GetLanguageIndex(int languageID) {
            for (int i = 0, end = TextResource.AvailableLanguages.Length; i != end; ++i) {
                if (TextResource.AvailableLanguages[i] == languageID) {
                    return i;
                }
            }

            return GetLanguageIndex(2057);
        }
    }
}
