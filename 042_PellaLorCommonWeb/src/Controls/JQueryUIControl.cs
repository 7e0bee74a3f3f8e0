/*
 * Adds the script and stylesheet references that a jQuery UI based control needs to the page
 * header while the control builds its children. CreateChildControls picks one set by the control's
 * exact runtime type and calls one Ensure method. Most Ensure methods first call shared helpers
 * for the core and widget pieces, then add their own files. Every file is an embedded resource:
 * ResourceExtractionHttpHandler builds its URL from the resource name, a MIME type and
 * ResourceInfo.ResourceAssembly, and the URL is handed to the header control under a string key.
 */
using System;
using System.Web.UI;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Controls
{
	/// <summary>
	/// A super class for code regarding all jQuery UI controls
	/// </summary>
	public abstract class JQueryUIControl : BaseControl
    {
	    #region Private Const
		
		/// <summary>
		/// These keys are passed with each URL to the header control. A script key and a style key
		/// may hold the same string, as the core pair does, because they go to separate
		/// AddJavaScriptSource and AddCssSource calls.
		/// </summary>
		private const string KEY_JS_CORE				= "JQUERY_UI_CORE";
		private const string KEY_CSS_CORE				= "JQUERY_UI_CORE";
		private const string KEY_CSS_THEME				= "JQUERY_UI_THEME";
	    private const string KEY_JS_SLIDER				= "JQUERY_UI_SLIDER";
		private const string KEY_CSS_SLIDER				= "JQUERY_UI_SLIDER";
	    private const string KEY_JS_WIDGET				= "JQEURY_UI_WIDGET";
	    private const string KEY_JS_DATEPICKER			= "JQUERY_UI_DATEPICKER";
		private const string KEY_CSS_DATEPICKER			= "JQUERY_UI_DATEPICKER";
		private const string KEY_JS_MOUSE				= "JQUERY_UI_MOUSE";
		private const string KEY_JS_DROPDOWNCHECKLIST	= "JQUERY_UI_DROPDOWNCHECKLIST";
		private const string KEY_CSS_DROPDOWNCHECKLIST	= "JQUERY_UI_DROPDOWNCHECKLIST";
		private const string KEY_JS_EFFECTS_CORE		= "JQUERY_UI_EFFECTS_CORE";
		private const string KEY_JS_EFFECTS_SLIDE		= "JQUERY_UI_EFFECTS_SLIDE";
		private const string KEY_JS_ACCORDION			= "JQUERY_UI_ACCORDION";
		private const string KEY_CSS_ACCORDION			= "JQUERY_UI_ACCORDION";
	    private const string KEY_JS_TOGGLEPANELS		= "TOGGLEPANELS";
        private const string KEY_JS_FILEUPLOAD			= "JQUERY_FILEUPLOAD";
        private const string KEY_JS_IFRAME_TRANSPORT	= "JQUERY_IFRAME_TRANSPORT";
        private const string KEY_CSS_FILEUPLOAD			= "JQUERY_FILEUPLOAD";
        private const string KEY_CSS_BOOTSTRAP			= "BOOTSTRAP";

        #endregion

        /// <summary>
		/// Called by ASP.NET framework to create child controls - adds the scripts and styles the control needs to the page header
		/// </summary>
		protected override void CreateChildControls()
		{
            // call base class method
            // -----------------------------------------------------------------
			base.CreateChildControls ();


            // Without a header control there is nowhere to add references, so the method returns
            // after building the base children and adds nothing.
            BaseHeaderCtrl ctrl = ASPNetHelper.GetHeaderControl(base.Page);

		    if (ctrl == null)
		        return;

            // Types are compared with ==, so only these exact classes match. A subclass of
            // DatePicker, for example, falls through every branch and gets no references.
            System.Type t = GetType();

            // add scripts and css to head depending on which control we have
            // -----------------------------------------------------------------
		    if (t == typeof(ExSlider) || t == typeof(ExRangeSlider))
		    {
		        // ExSlider and ExRangeSlider share one set of files.
		        EnsureSlider(ctrl);
		    }
            else if (t == typeof(DatePicker))
            {
                EnsureDatePicker(ctrl);
            }
            else if (t == typeof(DropDownCheckList))
            {
                EnsureDropDownCheckList(ctrl);
            }
            else if (t == typeof(PopUpBoxManager))
            {
                EnsurePopUpBoxManager(ctrl);
            }
            else if(t == typeof(TogglePanelsCtrl))
            {
                EnsureTogglePanels(ctrl);
            }
            else if(t == typeof(Accordion))
            {
                EnsureAccordion(ctrl);
            }
            else if (t == typeof(ExFileUpload))
            { 
                EnsureExFileUpload(ctrl);
            }
        }


        /// <summary>
        /// Turns an embedded resource name into a handler URL served as text/javascript and adds it
        /// to the header under the given key.
        /// </summary>
        private static void AddJavaScript(string key, string path, BaseHeaderCtrl ctrl)
		{
            ctrl.AddJavaScriptSource(key, ResourceExtractionHttpHandler.BuildResourceUrl(path, "text/javascript", ResourceInfo.ResourceAssembly));
		}

		/// <summary>
		/// Works like AddJavaScript, but the URL is served as text/css and added as a stylesheet.
		/// </summary>
		private static void AddCSS(string key, string path, BaseHeaderCtrl ctrl)
		{
		    ctrl.AddCssSource(key, ResourceExtractionHttpHandler.BuildResourceUrl(path, "text/css", ResourceInfo.ResourceAssembly));
		}

	    /// <summary>
	    /// Adds the core script plus the core and theme stylesheets. Every Ensure method except
	    /// EnsurePopUpBoxManager calls this first, so these three keys are passed again for each
	    /// such control type.
	    /// </summary>
	    private static void EnsureUICore(BaseHeaderCtrl ctrl)
		{
			AddJavaScript(	KEY_JS_CORE, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.core.min.js", ctrl);
			AddCSS(			KEY_CSS_CORE, "PellaLor.Common.Resources.Web.Scripts.CSS.JQuery.UI.Redmond.jquery.ui.core.1.8.1.css", ctrl);
		    AddCSS(			KEY_CSS_THEME, "PellaLor.Common.Resources.Web.Scripts.CSS.JQuery.UI.Redmond.jquery.ui.theme.1.8.1.css", ctrl);
		}
		
		private static void EnsureEffectsCore(BaseHeaderCtrl ctrl)
		{
			AddJavaScript(	KEY_JS_EFFECTS_CORE, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.effect.min.js", ctrl);
		}
		
		private static void EnsureEffectsSlide(BaseHeaderCtrl ctrl)
		{
			AddJavaScript(	KEY_JS_EFFECTS_SLIDE, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.effect-slide.min.js", ctrl);
		}

		private static void EnsureWidget(BaseHeaderCtrl ctrl)
		{
			AddJavaScript(	KEY_JS_WIDGET, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.widget.min.js", ctrl);
		}
        
		/// <summary>
		/// jQuery UI's slider builds on the widget factory and mouse handling, so the core, widget
		/// and mouse scripts are added before the slider script.
		/// </summary>
		private static void EnsureSlider(BaseHeaderCtrl ctrl)
		{
		    EnsureUICore(ctrl);
			EnsureWidget(ctrl);
			AddJavaScript(	KEY_JS_MOUSE, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.mouse.min.js", ctrl);
		    AddJavaScript(	KEY_JS_SLIDER, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.slider.min.js", ctrl);
		    AddCSS(			KEY_CSS_SLIDER, "PellaLor.Common.Resources.Web.Scripts.CSS.JQuery.UI.Redmond.jquery.ui.slider.1.8.1.css", ctrl);
		}
	    
		private static void EnsureTogglePanels(BaseHeaderCtrl ctrl)
		{
			EnsureUICore(ctrl);
			EnsureWidget(ctrl);

		    AddJavaScript(	KEY_JS_TOGGLEPANELS, "PellaLor.Common.Resources.Web.Scripts.JavaScript.togglePanels.js", ctrl);

		    // Adds the accordion stylesheet under the accordion key, the same key and URL that
		    // EnsureAccordion passes.
		    AddCSS(			KEY_CSS_ACCORDION, "PellaLor.Common.Resources.Web.Scripts.CSS.JQuery.UI.Redmond.jquery.ui.accordion.1.8.2.css", ctrl);
		}
    
		private static void EnsureAccordion(BaseHeaderCtrl ctrl)
	    {
		    EnsureUICore(ctrl);
			EnsureWidget(ctrl);

		    AddJavaScript(	KEY_JS_ACCORDION, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.accordion.min.js", ctrl);

		    AddCSS(			KEY_CSS_ACCORDION, "PellaLor.Common.Resources.Web.Scripts.CSS.JQuery.UI.Redmond.jquery.ui.accordion.1.8.2.css", ctrl);
		}

        private static void EnsureExFileUpload(BaseHeaderCtrl ctrl)
        {
            EnsureUICore(ctrl);
            EnsureWidget(ctrl);

            // Adds the upload plugin and its iframe transport scripts, then a plugin stylesheet
            // and a bootstrap stylesheet; all four come from outside the jQuery UI resource
            // folders.
            AddJavaScript(KEY_JS_FILEUPLOAD, "PellaLor.Common.Resources.Web.Scripts.JavaScript.jQuery.FileUpload.jquery.fileupload.js", ctrl);
            AddJavaScript(KEY_JS_IFRAME_TRANSPORT, "PellaLor.Common.Resources.Web.Scripts.JavaScript.jQuery.FileUpload.jquery.iframe-transport.js", ctrl);
   
            AddCSS(KEY_CSS_FILEUPLOAD, "PellaLor.Common.Resources.Web.Scripts.CSS.jQuery.FileUpload.jquery.fileupload-ui.css", ctrl);
            AddCSS(KEY_CSS_BOOTSTRAP, "PellaLor.Common.Resources.Web.Scripts.CSS.bootstrap.css", ctrl);
        }
        
		/// <summary>
		/// Needs only the core pieces; no widget script is added.
		/// </summary>
		private static void EnsureDatePicker(BaseHeaderCtrl ctrl)
        {
			EnsureUICore(ctrl);
			
			AddJavaScript(	KEY_JS_DATEPICKER, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.v1_10_4.jquery.ui.datepicker.min.js", ctrl);
		    AddCSS(			KEY_CSS_DATEPICKER, "PellaLor.Common.Resources.Web.Scripts.CSS.JQuery.UI.Redmond.jquery.ui.datepicker.1.8.1.css", ctrl);
        }

        private static void EnsureDropDownCheckList(BaseHeaderCtrl ctrl)
        {
			EnsureUICore(ctrl);
			EnsureWidget(ctrl);

            AddJavaScript(  KEY_JS_DROPDOWNCHECKLIST, "PellaLor.Common.Resources.Web.Scripts.JavaScript.JQuery.UI.DropdownChecklist.jquery-ui-dropdownchecklist.0.9.min.js", ctrl);
		    AddCSS(			KEY_CSS_DROPDOWNCHECKLIST, "PellaLor.Common.Resources.Web.Scripts.CSS.JQuery.UI.DropdownChecklist.jquery.ui.dropdownchecklist.0.9.css", ctrl);
        }

        /// <summary>
        /// Adds only the effects scripts; unlike the other sets, it neither calls EnsureUICore nor
        /// adds any stylesheet.
        /// </summary>
        private static void EnsurePopUpBoxManager(BaseHeaderCtrl ctrl)
        {
            EnsureEffectsCore(ctrl);
            EnsureEffectsSlide(ctrl);
        }
    }
}
