using System;

using PellaLor.Common.Web;
using PellaLor.Common.Policy.Filter.Bayesian.Stock;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Plugins.Filters.Bayesian.Stock.Web
{
	/// <summary>
	/// Configuration dialog for the stock Bayesian filter.
	/// </summary>
	public sealed class StockFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of the StockFilterDialog class.
		/// </summary>
		public StockFilterDialog()
			: base("bayesianstock", "bayesianstock")
		{
		}
		#endregion

		#region Overrides

		/// <summary>
		/// The configuration dialog is shown for the one module whose Guid is listed here.
		/// </summary>
		public override Guid[] ModuleGuids
		{
			get
			{
				// The plug-in in general belongs to one plug-in guid
				return(new Guid[] { new Guid("{9D58522F-8F7D-4D04-92D6-5AAA56351A86}") });
			}
		}
		
		#endregion

		#region MailFilterConfigurationDialog Overrides

		/// <summary>
		/// The dialog title is the same stock filter text 0 that goes into the body as {1}.
		/// </summary>
		protected override string InitializeTitleTemplate(int languageID)
		{ return(StockFilterTextResource.GetText(languageID, 0)); }
		
		/// <summary>
		/// The template's placeholders are filled in this order: the common phrase 31 as {0}, the
		/// filter title as {1} and the stock filter text 2 as {2}.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return(string.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, 31),
				StockFilterTextResource.GetText(languageID, 0),
				StockFilterTextResource.GetText(languageID, 2)));
		}

		#endregion
	}
}
