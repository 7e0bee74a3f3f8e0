using System.Data;

namespace PellaLor.Enterprise
{	
	/// <summary>
	/// Interface for configurable objects.
	/// </summary>
	public interface IConfigurable
	{			
		/// <summary>
		/// Returns the settings of this engine.
		/// </summary>
		/// <returns>DataSet that contains the settings.</returns>
		/// <remarks>Try to minimize private member variable references 
		/// performed! Look at it more like a reflection operation on the 
		/// object and all its members - which is what this function best 
		/// resembles, if you were to implement it using reflection.</remarks>
		DataSet GetSettings();

		/// <summary>
		/// Set engine settings from a settings object retreived from a XML document.
		/// </summary>
		/// <param name="pSettings">An object containing the settings.</param>
		void SetSettings(DataSet pSettings);
	}
}
