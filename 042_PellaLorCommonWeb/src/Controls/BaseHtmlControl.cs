/*
 * Serves an HTML control as JSON. The template from BaseResourceTemplate and a per-language
 * collection from InitializeI18 are packed into HtmlControlData and written by
 * JSONHelper.OutputJSON, with caching inherited from the base class.
 */
using System.Collections.Specialized;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.JSON;

namespace PellaLor.Common.Web.Controls {
	public abstract class BaseHtmlControl<TREQUESTCONTEXT> : BaseResourceTemplate<TREQUESTCONTEXT>, IHtmlControl where TREQUESTCONTEXT : RequestHandlerContext {

        protected BaseHtmlControl(string name)
            : this(name, name) {
        }
        
        private readonly NameValueCollection[] _i18 = new NameValueCollection[TextResource.AvailableLanguages.Length];

        protected BaseHtmlControl(string name, string templateName)
            :base(name, templateName, TemplateTypeEnum.Control) {
            
            for (int i = 0, end = TextResource.AvailableLanguages.Length; i != end; ++i) {
                // Runs after the base constructor, so the templates already exist; entries stay
                // null when InitializeI18 is not overridden.
                _i18[i] = InitializeI18(TextResource.AvailableLanguages[i]);
            }
        }

		protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext) {
			HtmlControlData htmlControlData = new HtmlControlData(GetHtmlTemplate(handlerContext.LanguageID)
				, GetI18Collection(handlerContext.LanguageID));

			return JSONHelper.OutputJSON(handlerContext, htmlControlData);
		}

        protected NameValueCollection GetI18Collection(int languageID) {
            // Uses the same index as the template, so an unknown language falls back the same way.
            return _i18[GetLanguageIndex(languageID)];
        }

        protected override string DefaultContentType {
            get { return "application/json"; }
        }

        public override bool RequiresAuthentication {
            get { return false; }
        }
	}
}
