namespace PellaLor.Enterprise.Administration.Pages {
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Text;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Web;
    using PellaLor.Common.Web.Controls.ClientCookieData;
    using WhitelabelConfiguration = PellaLor.Common.WhitelabelConfiguration;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Net.Http;

    /// <summary>
    /// Provides the java script [i18n] accessor object.
    /// </summary>
    public abstract class EnterprisePageHandler : BaseResourceTemplate<EnterprisePageHandlerContext> {
        /// <summary>
        /// Represents the custom java script that is always outputted on the page
        /// </summary>
        private readonly String[] _customJavaScript = new String[TextResource.AvailableLanguages.Length];

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="pageName"></param>
        protected EnterprisePageHandler(String pageName)
            : base(pageName, TemplateTypeEnum.Page) {
            // Script for every available language is built once per handler instance, at the same
            // index as its language in the available-language list.
            for (int i = 0, n = TextResource.AvailableLanguages.Length; i != n; i++) {
                var lcid = TextResource.AvailableLanguages[i];
                _customJavaScript[i] = GetCustomJavaScript(lcid);
            }
        }

        /// <summary>
        /// Post processes the content template before utilization
        /// </summary>
        /// <remarks>
        /// Default implementation is an empty implementation
        /// </remarks>
        /// <param name="dialogTemplate"></param>
        /// <param name="languageID"></param>
        /// <returns></returns>
        protected override String PostProcessContentTemplate(String dialogTemplate, int languageID) {
            return dialogTemplate;
        }

        /// <summary>
        /// Initializes custom java script variables for this page
        /// </summary>
        /// <remarks>
        /// Default implementation is an empty implementation
        /// </remarks>
        protected virtual void InitializeCustomJavaScriptVariables(int languageID, CustomJavaScriptEmitter emitter) {
            
        }

        /// <summary>
        /// Returns the custom java script for this page
        /// </summary>
        /// <returns></returns>
        private string GetCustomJavaScript(int languageID) {
            var c = new CustomJavaScriptEmitter();
            // A null i18 collection from the subclass is replaced so the wait phrase can always be
            // added.
            var i18E = InitializeI18(languageID);
            if (i18E == null) {
                i18E = new NameValueCollection();
            }
            i18E.Add("PleaseWait", CommonPhrases.GetText(languageID, 9));
            c.EmitJavaScriptVariable("i18", i18E);
            // Subclass variables are emitted between the i18 data and the common variables, in
            // that order in the output object.
            InitializeCustomJavaScriptVariables(languageID, c);
            c.EmitJavaScriptVariable("version", "5.0.7.6");
            c.EmitJavaScriptVariable("productType", 1);
            c.EmitJavaScriptVariable("sessionTimeout", 10);
            c.EmitJavaScriptVariable("supportsUserFilterSettings", WhitelabelConfiguration.SupportUserFilterSettings);
            c.EmitJavaScriptVariable("pageName", Name);
            c.EmitJavaScriptVariable("defaultPageSize", 20);
            c.EmitJavaScriptVariable("antivirusSupported", WhitelabelConfiguration.VIRUSfighterProductSupported);
            c.EmitJavaScriptVariable("sessionCookieName", ClientCookieDataManager.CLIENT_DATA_COOKIE_NAME);
            c.EmitJavaScriptVariable("persistentCookieName", ClientCookieDataManager.CLIENT_PERSISTENT_DATA_COOKIE_NAME);
            c.EmitJavaScriptVariable("languageID", languageID);
            return c.ToString();
        }

        /// <summary>
        /// Returns the custom java script
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        protected String GetCustomJavaScript(EnterprisePageHandlerContext handlerContext) {
            // Looks up the prebuilt script by language index, so the language must map to an index
            // of the available-language list.
            return _customJavaScript[GetLanguageIndex(handlerContext.LanguageID)];
        }

        /// <summary>
        /// Emits the default template / file, with caching.
        /// </summary>
        protected void EmitDefaultTemplate(EnterprisePageHandlerContext handlerContext) {
            handlerContext.AppendHtml(GetHtmlTemplate(handlerContext));
            handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));
        }

        /// <summary>
        /// Emits the default template and its custom java script; pages with more to say override this.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext) {
            EmitDefaultTemplate(handlerContext);
            return HttpErrorCodeEnum.OK;
        }

        /// <summary>
        /// Emits custom java script variables to the current session context
        /// </summary>
        public sealed class CustomJavaScriptEmitter {
            /// <summary>
            /// Initializes a new instance
            /// </summary>
            internal CustomJavaScriptEmitter() {
                
            }

            /// <summary>
            /// Represents the string being outputted
            /// </summary>
            private readonly StringBuilder _sb = new StringBuilder();

            /// <summary>
            /// Emits the name of a javascript variable named <paramref name="variableName"/>.
            /// </summary>
            /// <param name="variableName"></param>
            private void EmitJavaScriptVariableName(string variableName) {
                // Entries after the first are comma-separated to form a single object literal
                // body.
                if (_sb.Length > 0) {
                    _sb.Append(',');
                }
                _sb.Append('\"').Append(variableName).Append("\":");
            }

            /// <summary>
            /// Emits a <paramref name="variableData"/> number variable
            /// </summary>
            /// <param name="variableName"></param>
            /// <param name="variableData"></param>
            public void EmitJavaScriptVariable(String variableName, Int32 variableData) {
                this.EmitJavaScriptVariableName(variableName);
                _sb.Append(variableData.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Emits a <paramref name="variableData"/> string variable
            /// </summary>
            /// <param name="variableName"></param>
            /// <param name="variableData"></param>
            public void EmitJavaScriptVariable(String variableName, String variableData) {
                this.EmitJavaScriptVariableName(variableName);
                // The value is wrapped in quotes as given, with no escaping applied.
                _sb.Append('\"').Append(variableData).Append('\"');
            }

            /// <summary>
            /// Emits a <paramref name="variableData"/> boolean variable
            /// </summary>
            /// <param name="variableName"></param>
            /// <param name="variableData"></param>
            public void EmitJavaScriptVariable(String variableName, Boolean variableData) {
                this.EmitJavaScriptVariableName(variableName);
                _sb.Append(variableData ? "true" : "false");
            }

            /// <summary>
            /// Emits a <paramref name="variableData"/> JSON variable
            /// </summary>
            /// <param name="variableName"></param>
            /// <param name="variableData"></param>
            public void EmitJavaScriptVariable<T>(String variableName, T variableData) {
                this.EmitJavaScriptVariableName(variableName);
                // Generic values are serialized as JSON using language 2057.
                _sb.Append(JSONSerializerConfiguration.Serialize(variableData, true, 2057));
            }

            /// <summary>
            /// Returns the java script variables
            /// </summary>
            /// <returns></returns>
            public override string ToString() {
                if (_sb.Length > 0) {
                    // All variables become properties of one _sfdata object; nothing is emitted
                    // when no variable was added.
                    return "<script type=\"text/javascript\">var _sfdata={" + _sb + "};</script>";
                }
                return String.Empty;
            }
        }
    }
}
