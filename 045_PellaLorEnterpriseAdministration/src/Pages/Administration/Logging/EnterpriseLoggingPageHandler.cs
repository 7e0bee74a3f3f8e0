/*
 * Renders the logging settings page for administrators by filling one template with localized
 * titles from abstract hooks. PostProcessContentTemplate collects the titles, the activity
 * checkboxes built by LoggingType and BuildLoggingTypesHtml, and the numeric exception levels. It
 * places them into the template by position, then hands the result to the base class. Every
 * request is answered with the default template and an OK code.
 */
#region Using directives

using System;
using System.Globalization;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using System.Text;

#endregion

namespace PellaLor.Enterprise.Administration.Pages.Administration.Logging
{
	public abstract class EnterpriseLoggingPageHandler : EnterprisePageHandler
	{
		/// <summary>
		/// Pairs a caption with an activity type and renders both as one checkbox cell whose value
		/// is the type's Value.
		/// </summary>
		protected sealed class LoggingType
		{
			private readonly string _title;
			private readonly ActivityTypeEnum _type;
			
			public LoggingType(string title, ActivityTypeEnum type)
			{
				_title = title;
				_type = type;
			}

			/// <summary>
			/// Each cell takes six of twelve grid columns on extra-small screens and three from the
			/// small breakpoint up, so two or four checkboxes fit per row; every checkbox shares
			/// the logging-activity-type class.
			/// </summary>
			internal string Render()
			{
				var html = new StringBuilder();
				html.Append("<div class='col-xs-6 col-sm-3'>");
				html.Append(String.Format("<div class=\"checkbox\"><label><input type=\"checkbox\" value=\"{0}\" class=\"logging-activity-type\"/> {1}</label></div>", _type.Value, _title));
				html.Append("</div>");
				
				return html.ToString();
			}
		}
		
		protected abstract string GetPageTitle(int languageID);
		/// <summary>
		/// Returns the checkbox entries and, through out parameters, the three activity section
		/// captions; the array order is the order the checkboxes appear.
		/// </summary>
		protected abstract LoggingType[] GetActivityLoggingTypes(int languageID, out string activityLoggingSettingsTitle, out string enableActivityLoggingTitle, out string logActivitiesTitle);
		protected abstract string GetAutoDeleteOldLogFilesTitle(int languageID);
		
		protected abstract void GetErrorLoggingTitles(int languageID, out string errorLoggingTitle,
		                                              out string enableErrorLogging, out string logActivities,
		                                              out string logErrorsToFile, out string errorLevel,
		                                              out string important, out string medium,
		                                              out string verbose, out string any);
		
		protected abstract void GetCoreLoggingTitles(int languageID, out string coreLoggingTitle,
		                                             out string enableCoreLogging);
		
		protected EnterpriseLoggingPageHandler()
			: base("logging")
		{
		}

		/// <summary>
		/// Fills placeholders by position: {0} page title, {1} to {3} activity captions, {4} the
		/// activity checkboxes, {5} the auto-delete caption, {6} to {9} error section captions, and
		/// {10} to {17} four pairs of level number and caption from Important to Any. Then {18} and
		/// {19} hold the core logging captions and {20} the solution-specific HTML. Arguments and
		/// template slots must be reordered together.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			string autoDeleteOldLogFilesTitle = GetAutoDeleteOldLogFilesTitle(languageID);
			
			string activityLoggingSettingsTitle;
			string enableActivityLoggingTitle;
			string logActivitiesTitle;
			var loggingTypes = GetActivityLoggingTypes(languageID, out activityLoggingSettingsTitle, out enableActivityLoggingTitle, out logActivitiesTitle);
			
			string errorLoggingTitle;
			string enableErrorLogging;
			string logActivities;
			string logErrorsToFile;
			string errorLevel;
			string important;
			string medium;
			string verbose;
			string any;
			GetErrorLoggingTitles(languageID, out errorLoggingTitle, out enableErrorLogging, out logActivities,
			                      out logErrorsToFile, out errorLevel, out important, out medium, out verbose, out any);
			
			string coreLoggingTitle;
			string enableCoreLogging;
			GetCoreLoggingTitles(languageID, out coreLoggingTitle, out enableCoreLogging);			       
 			
 			// Level numbers are formatted with the invariant culture, so the values written into
 			// the HTML do not depend on the server's current culture.
 			dialogTemplate = String.Format(dialogTemplate,
			                               GetPageTitle(languageID),
			                               activityLoggingSettingsTitle, 
			                               enableActivityLoggingTitle,
			                               logActivitiesTitle,
			                               BuildLoggingTypesHtml(loggingTypes),
			                               autoDeleteOldLogFilesTitle,
			                               errorLoggingTitle, 
			                               enableErrorLogging, 
			                               errorLevel,
			                               logErrorsToFile, 
			                               ((int)ExceptionLevelEnum.Important).ToString(CultureInfo.InvariantCulture),
			                               important,
			                               ((int)ExceptionLevelEnum.Medium).ToString(CultureInfo.InvariantCulture),
			                               medium,
			                               ((int)ExceptionLevelEnum.Verbose).ToString(CultureInfo.InvariantCulture),
			                               verbose,
			                               ((int)ExceptionLevelEnum.Any).ToString(CultureInfo.InvariantCulture),
			                               any,
			                               coreLoggingTitle,
			                               enableCoreLogging,
			                               GetSolutionSpecificLoggingHtml(languageID)
			                              );
			                               
			// The base class receives the already filled template, so its own processing sees
			// final text rather than these placeholders.
			return base.PostProcessContentTemplate(dialogTemplate, languageID);
		}

		public override SecurityTypeEnum RequiredSecurityType
		{
			get { return SecurityTypeEnum.Administrator; }
		}

		public override bool RequiresAuthentication
		{
			get { return true; }
		}

		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
		{
			EmitDefaultTemplate(handlerContext);

			return HttpErrorCodeEnum.OK;
		}
		
		/// <summary>
		/// Empty by default, so slot {20} renders nothing unless a subclass overrides this.
		/// </summary>
		protected virtual string GetSolutionSpecificLoggingHtml(int languageID)
		{
			return String.Empty;
		}
		
		/// <summary>
		/// Joins the cells in array order; an empty array yields an empty string.
		/// </summary>
		private static string BuildLoggingTypesHtml(LoggingType[] loggingTypes)
		{
			var loggingTypesHtml = new StringBuilder();
			
			foreach (var logType in loggingTypes)
			{
				loggingTypesHtml.Append(logType.Render());
			}

			return loggingTypesHtml.ToString();
		}
	}
}
