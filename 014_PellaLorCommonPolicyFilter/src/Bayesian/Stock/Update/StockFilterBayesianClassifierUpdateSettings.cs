using System;
using System.Runtime.Serialization;

using PellaLor.Common.Algorithms.Bayesian.Update;
using PellaLor.Common.Update;

namespace PellaLor.Common.Policy.Filter.Bayesian.Stock.Update
{
	/// <summary>
	/// Describes the Update Module settings for the Internal stock Bayesian filter.
	/// </summary>
	[Serializable]
	public sealed class StockFilterBayesianClassifierUpdateSettings : BayesianClassifierUpdateSettings
	{
		#region Constants

		/// <summary>
		/// The globally unique Guid of this module;
		/// </summary>
		private const string MODULE_GUID = "{58D9818F-2203-4985-A5CD-C86C1EE8CAC7}";
		
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the StockFilterBayesianClassifierUpdateSettings class.
		/// </summary>
		public StockFilterBayesianClassifierUpdateSettings()
			: base()
		{
			// empty, required for the compiler
		}

		/// <summary>
		/// Creates a new instance of the StockFilterBayesianClassifierUpdateSettings class.
		/// </summary>
		/// <param name="clone">The object to clone</param>
		private StockFilterBayesianClassifierUpdateSettings(StockFilterBayesianClassifierUpdateSettings clone) : base(clone)
		{
			// empty, required for the compiler
		}

		/// <summary>
		/// Creates a new instance of the StockFilterBayesianClassifierUpdateSettings class.
		/// </summary>
		/// <param name="info">Object to deserialize from.</param>
		/// <param name="context">The called context.</param>
		private StockFilterBayesianClassifierUpdateSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// empty, required for the compiler
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Names the classifier data the update module works on; the base class uses it to pick
		/// which Bayesian classifier these update settings apply to.
		/// </summary>
		protected override string BayesianClassifierIdentifier
		{
			get
			{
				return("Stock.bin");
			}
		}

		/// <summary>
		/// Returns the full name of the update module.
		/// </summary>
		/// <param name="languageID">The current language selected.</param>
		/// <returns>The full name of the plug-in.</returns>
		public override string GetModuleFullName(int languageID)
		{
			// Text ID 3 of the stock filter's text resource holds the module's full name.
			return(StockFilterTextResource.GetText(languageID, 3));
		}

		/// <summary>
		/// Returns the description of the module.
		/// </summary>
		/// <param name="languageID">The language ID of the description language.</param>
		/// <returns>The text.</returns>
		public override string GetModuleDescription(int languageID)
		{
			// Text ID 4 of the stock filter's text resource holds the module's description.
			return(StockFilterTextResource.GetText(languageID, 4));
		}

		/// <summary>
		/// Returns the unique Guid associated with the client module
		/// on which updates will take place.
		/// </summary>
		public override Guid ModuleGUID
		{ get { return new Guid(MODULE_GUID); } }

		/// <summary>
		/// Returns a copy of the Product Update Settings.
		/// </summary>
		public override ProductUpdateSetting Clone()
		{ return new StockFilterBayesianClassifierUpdateSettings(this); }
		#endregion
		
	}
}
